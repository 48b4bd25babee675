using System;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using Tobii.GazeSelection.Common.DisplayAreaHandling;
using Tobii.GazeSelection.Common.EyeTracking;
using Tobii.GazeSelection.Common.LowLevelHooks;
using Tobii.GazeSelection.Common.SecureDesktop;
using Tobii.GazeSelection.Common.Settings;
using Tobii.GazeSelection.Core;
using Tobii.GazeSelection.InputMethods;
using ZalreRia.SharedComponents.DisplayAreaHandling;
using ZalreRia.SharedComponents.Utilities;
using ZalreRia.SharedComponents.Utilities.Mouse;

namespace Tobii.GazeSelection.Startup.Tests
{
    /// <summary>
    /// The engine side of the tests: raw gaze on demand, and a record of blocked interaction.
    /// </summary>
    internal sealed class EngineClient : IEyeTrackingEngineClient
    {
        public event EventHandler<RawGazeCoordinateEventArgs> RawGazeData;
        public event EventHandler<ClientShutdownRequestedEventArgs> ClientShutdownRequested;
        public event EventHandler<ClientIsEnabledChangedEventArgs> ClientIsEnabledChanged;

        public bool IsInteractionBlocked { get; private set; }
        public bool IsInitialized => true;
        public bool IsTopmostConfigurationActive => false;
        public EyeControlInteractionMode EyeControlInteractionMode => EyeControlInteractionMode.On;
        public ILowLevelHooksWrapper LowLevelHooksWrapper => null;
        public ISecureDesktopWrapper SecureDesktopWrapper => null;
        public IDisplayPlaneProvider CalibrationPlaneProvider => null;
        public IDisplaySetupStateProvider DisplaySetupStateProvider => null;

        public void Gaze(double x, double y)
        {
            RawGazeData?.Invoke(this, new RawGazeCoordinateEventArgs { GazePointData = new System.Windows.Point(x, y) });
        }

        public bool TryInitialize() => true;
        public void Sleep() { }
        public void Wake() { }
        public void Calibrate() { }
        public void BlockInteraction() => IsInteractionBlocked = true;
        public void UnblockInteraction() => IsInteractionBlocked = false;
        public void Dispose() { }
    }

    internal sealed class Hooks : ILowLevelHooksWrapper
    {
        public event EventHandler<LowLevelMouseEventArgs> MouseMoved;
        public event EventHandler<MouseMovementEventArgs> MouseOverrideActiveChanged;
        public void EnableHookNotifications(bool enable) { }
        public void RegisterKeyEventHandler(Key key, KeyMessage keyMessage, EventHandler<LowLevelKeyboardEventArgs> eventHandler) { }
        public void UnregisterKeyEventHandler(Key key, KeyMessage keyMessage, EventHandler<LowLevelKeyboardEventArgs> eventHandler) { }
    }

    /// <summary>
    /// A 1920 x 1080 eye-tracked screen at the desktop's origin.
    /// </summary>
    internal sealed class Screens : IEyeTrackedScreenProvider, IScreen
    {
        public event EventHandler<ScreenChangedEventArgs> EyeTrackedScreenChanged;
        public IScreen EyeTrackedScreen => this;
        public string DeviceName => "Screen";
        public System.Drawing.Rectangle Bounds => new System.Drawing.Rectangle(0, 0, 1920, 1080);
        public void Dispose() { }
    }

    /// <summary>
    /// A user interface thread, and the kernel as the program makes it. Mono runs one dispatcher
    /// loop a process at a time (the next Dispatcher.Run throws while one runs), so Dispose waits
    /// for the thread to end.
    /// </summary>
    internal sealed class Program : IDisposable
    {
        private readonly Thread _thread;

        public Program(IGazeDataProvider gazeDataProvider = null)
        {
            var ready = new ManualResetEventSlim();
            _thread = new Thread(() =>
            {
                Dispatcher = Dispatcher.CurrentDispatcher;
                ready.Set();
                Dispatcher.Run();
            }) { IsBackground = true };
            _thread.Start();
            ready.Wait();

            var store = SettingsStore.Instance;
            Kernel = new Kernel(Dispatcher, null, null, store, gazeDataProvider ?? new EyeAssistInteraction.EyeXGazeDataProvider(Dispatcher, Client, new EyePositionFilter()), new InputMethodFactory(store), null,
                                new Hooks(), new Screens(), null, Client, null, null, Client);
        }

        public EngineClient Client { get; } = new EngineClient();

        public Dispatcher Dispatcher { get; private set; }

        public Kernel Kernel { get; }

        public void Dispose()
        {
            Kernel.Dispose();
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(Dispatcher.ExitAllFrames));
            _thread.Join();
        }
    }
}
