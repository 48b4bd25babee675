// Stands in for the host program of the overlay module (the computer-control app, not in the tree): builds an
// Autofac container with OverlayModule and the host's services, then plays an overlay file (the argument, else the
// first in the overlays folder). The mouse cursor stands in for the gaze point.
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using Autofac;
using Briteza.Common.Devices.Screen;
using Briteza.Common.Logging;
using Briteza.Common.Models.Displays;
using Briteza.EyeTracking.Core.EyeTracker;
using Briteza.EyeTracking.RegionInteraction;
using Briteza.Overlays.Player.Models;
using Briteza.Phoenix.Core.Features;
using Briteza.Phoenix.Overlay.Wpf.DependencyModules;
using Briteza.Phoenix.Overlay.Wpf.Utils;
using Briteza.Phoenix.Settings;
using Briteza.Phoenix.Wpf.Common.Input.Keyboard;
using Briteza.Phoenix.Wpf.Common.Input.Mouse;
using Forms = System.Windows.Forms;

namespace OverlayHostExample
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var app = new Application();
            app.Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/Briteza.Phoenix.Resources;component/Animations/RegionFeedbackAnimations.xaml")
            });

            var builder = new ContainerBuilder();
            builder.RegisterModule(new OverlayModule(new FeatureFlagsRouter()));
            builder.RegisterType<ConsoleLog>().As<ILog>().SingleInstance();
            builder.RegisterType<Keyboard>().As<IKeyboard>().SingleInstance();
            builder.RegisterType<Mouse>().As<IMouse>().SingleInstance();
            builder.RegisterType<CursorEyeTracker>().As<IEyeTracker>().SingleInstance();
            builder.RegisterType<GazeRegionInteraction>().As<IRegionInteraction>().SingleInstance();
            builder.RegisterType<SettingsProvider>().As<ISettingsProvider>().SingleInstance();
            builder.RegisterType<PrimaryScreenProvider>().As<IScreenProvider>().SingleInstance();

            using var container = builder.Build();
            var player = container.Resolve<IOverlaysPlayer>();
            player.Load(args.FirstOrDefault() ?? OverlaysUtils.GetOverlaysFiles().First());
            player.Play();
            app.Run();
        }
    }

    /// <summary>The host's logger: writes to the console.</summary>
    internal class ConsoleLog : ILog
    {
        public void Trace(string message) => Console.WriteLine($"TRACE {message}");
        public void Debug(string message) => Console.WriteLine($"DEBUG {message}");
        public void Info(string message) => Console.WriteLine($"INFO  {message}");
        public void Warn(string message, Exception ex = null) => Console.WriteLine($"WARN  {message} {ex}");
        public void Error(string message, Exception ex = null) => Console.WriteLine($"ERROR {message} {ex}");
        public void Fatal(string message, Exception ex = null) => Console.WriteLine($"FATAL {message} {ex}");
    }

    /// <summary>Stands in for the eye tracker: the cursor position is the gaze point, 30 times a second.</summary>
    internal class CursorEyeTracker : IEyeTracker
    {
        private readonly Timer _timer;

        public CursorEyeTracker()
        {
            _timer = new Timer(_ => FilteredGazePoint?.Invoke(this, new GazePointEventArgs(new Point(Forms.Cursor.Position.X, Forms.Cursor.Position.Y))), null, 0, 33);
        }

        public event EventHandler<GazePointEventArgs> FilteredGazePoint;
    }

    /// <summary>The host's screen: the primary screen.</summary>
    internal class PrimaryScreenProvider : IScreenProvider
    {
        public event EventHandler<ScreenChangedEventArgs> ScreenChanged;

        public Display Screen => new()
        {
            Bounds = new Rect(0, 0, Forms.Screen.PrimaryScreen.Bounds.Width, Forms.Screen.PrimaryScreen.Bounds.Height),
            DiuBounds = new Rect(0, 0, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight)
        };
    }
}
