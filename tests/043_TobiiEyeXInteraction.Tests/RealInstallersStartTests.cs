using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Castle.MicroKernel;
using Castle.MicroKernel.Context;
using Castle.MicroKernel.Registration;
using Castle.Core;
using Microsoft.Win32;
using Tobii.EyeX.Interaction.Bootstrapping;
using Tobii.EyeX.Interaction.Core.Bootstrapping;
using Tobii.EyeX.Interaction.Core.Screentime;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.Bootstrapping;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Foundation.FeatureToggling;
using Tobii.EyeX.Interaction.Foundation.Input;
using Tobii.EyeX.Interaction.Foundation.Input.Mouse;
using Tobii.EyeX.Interaction.Modules.AmbientLightLevelLogger;
using Tobii.EyeX.Interaction.Modules.BatterySaver;
using Tobii.EyeX.Interaction.Modules.FoveatedPrivacy;
using Tobii.EyeX.Interaction.Modules.KeyboardLight;
using Tobii.EyeX.Interaction.Modules.NotificationArea;
using Tobii.EyeX.Interaction.Modules.Pointers;
using Tobii.EyeX.Interaction.Modules.Presence;
using Tobii.EyeX.Interaction.Modules.ScreenTime;
using Tobii.EyeX.Interaction.Modules.VCam;
using Tobii.EyeX.Interaction.Modules.WindowsCore;
using Tobii.EyeX.Interaction.Settings;
using Tobii.EyeX.Interaction.Statistics;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Xunit;

namespace Tobii.EyeX.Interaction.Tests
{
    public class RealInstallersStartTests
    {
        /// <summary>
        /// What the start resolves: FeatureBootstrapper's modules and features, and the statistics
        /// manager and IPC servers OnStartup resolves around it.
        /// </summary>
        private static readonly Type[] Started =
        {
            typeof(AggregatedAcquisitionProfile), typeof(PointersModule), typeof(BatterySaverModule), typeof(PresenceModule),
            typeof(WindowsCoreModule), typeof(ScreenTimeModule), typeof(KeyboardLightModule), typeof(NotificationAreaModule),
            typeof(AmbientLightLevelLoggerModule), typeof(VirtualCameraModule), typeof(FoveatedPrivacyModule),
            typeof(CursorConcealManager), typeof(GuestCalibrationLauncher), typeof(EventRecorderService),
            typeof(IStatisticsModuleManager), typeof(IInteractionSettingsIpcServer), typeof(IScreentimeIpcServer)
        };

        [Fact]
        public void The_start_finds_every_service_it_needs_among_the_apps_own_registrations()
        {
            using (var app = new RealApp())
            {
                foreach (var type in Started)
                {
                    var missing = Unregistered(app.Container.Kernel, type, new Dictionary<Type, Type[]>());
                    Assert.True(missing.Length == 0, $"{type.Name} needs {string.Join<Type>(", ", missing)}");
                    var stop = Record.Exception(() => app.Container.Resolve(type));
                    Assert.True(stop == null || StopsWhereMonoStops(stop), $"{type.Name}: {stop}");
                }

                var recorder = app.Container.Resolve<IStatisticsRecorder>();
                var run = Record.Exception(() => FeatureBootstrapper.Run(app.Container.Resolve<IFeatureToggler>(), app.Container, recorder));
                Assert.True(run == null || StopsWhereMonoStops(run), run?.ToString());
            }
        }

        /// <summary>
        /// The services a component's constructors need that no installer registered, followed down
        /// through the registered ones; Windsor builds a component by a constructor whose services it
        /// all has. Values (given by the registration) and collections (may be empty) need none.
        /// </summary>
        private static Type[] Unregistered(IKernel kernel, Type service, Dictionary<Type, Type[]> found)
        {
            if (found.TryGetValue(service, out var known) || service.IsPrimitive || service == typeof(string) || service.IsArray
                || service.IsGenericType && service.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                return known ?? Type.EmptyTypes;
            }

            var handler = kernel.GetHandler(service);
            if (handler == null)
            {
                return new[] { service };
            }

            found[service] = Type.EmptyTypes;
            var model = handler.ComponentModel;
            // An instance, a factory method or a class not built here needs no constructor.
            return found[service] = model.CustomComponentActivator != null || model.Constructors.Count == 0 ? Type.EmptyTypes : model.Constructors
                .Select(c => c.Dependencies.Where(d => !d.HasDefaultValue).SelectMany(d => Unregistered(kernel, d.TargetItemType, found)).Distinct().ToArray())
                .OrderBy(missing => missing.Length).First();
        }

        /// <summary>
        /// Where Mono stops the real start: WPF types it cannot load (and the members of .NET 4.5's
        /// WindowsBase it lacks), Windows functions, and Windows Forms without a Windows desktop.
        /// </summary>
        private static bool StopsWhereMonoStops(Exception e)
        {
            while (e.InnerException != null)
            {
                e = e.InnerException;
            }

            return e is TypeLoadException || e is MissingMemberException || e.Message.EndsWith(NotBuiltHere)
                || e.TargetSite?.Module.Assembly == typeof(System.Windows.Forms.Control).Assembly;
        }

        private const string NotBuiltHere = "holds WPF types";

        /// <summary>
        /// The container EyeXInteractionBootstrapper.Configure builds, installer by installer,
        /// without its WPF Application. What Mono cannot load is replaced, and only that: the WPF
        /// names CoreInstaller needs to run and to find the core's windows (System.Windows shells in
        /// this assembly, standing for PresentationFramework and PresentationCore), a class
        /// holding WPF types is registered but not built (AppUnderTest's seam), and a service of
        /// such a type is answered by "not here". The user whose local app data holds the system
        /// configuration is given by the code's own test override, in a registry of this test.
        /// </summary>
        private sealed class RealApp : IDisposable
        {
            private const string UserSid = "S-1-5-21-430032";
            // One folder for every run: Mono writes its registry back there when the process ends.
            private static readonly string Dir = Path.Combine(Path.GetTempPath(), "043-start");
            public readonly ApplicationContainer Container = new ApplicationContainer();

            static RealApp()
            {
                AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                    args.Name.StartsWith("PresentationFramework,") || args.Name.StartsWith("PresentationCore,") ? typeof(RealApp).Assembly : null;
            }

            public RealApp()
            {
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Dir, "registry"));
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\TobiiTest", "CustomUserValueKey", UserSid);
                Registry.SetValue($@"HKEY_USERS\{UserSid}\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders", "Local AppData", Dir);
                new System.Windows.Application();
                AppUnderTest.SkipClassesMonoCannotLoad(Container);
                Container.Kernel.Resolver.AddSubResolver(new NotHere());

                // ApplicationBootstrapper.Configure, then EyeXInteractionBootstrapper.Configure.
                Container.Register(Component.For<ILoggerProvider>().ImplementedBy<Tobii.Experience.Logging.Log4NetLoggerFactory>());
                Container.Install(ExtensionsInstallerProvider.GetInstaller(this));
                Container.Install(new CoreInstaller());
                Container.Install(new FoundationInstaller(new Tobii.Interaction.Host()));
                Container.Install(new EyeXInteractionInstaller());
                Container.Install(new Foundation.Constraints.CoreConstraintsFactoriesInstaller());
                Container.Install(new FoundationConstraintsFactoriesInstaller());
                Container.Install(new StatisticsInstaller());
                Container.Resolve<LastConnectedDeviceStorage>();
            }

            public void Dispose()
            {
                Container.Dispose();
            }
        }

        /// <summary>
        /// A service whose type Mono cannot set up (it holds WPF types) is there but not built here.
        /// </summary>
        private sealed class NotHere : ISubDependencyResolver
        {
            public bool CanResolve(CreationContext context, ISubDependencyResolver contextHandlerResolver, ComponentModel model, DependencyModel dependency)
            {
                try
                {
                    // The check Windsor makes first on a dependency's type.
                    typeof(IKernel).IsAssignableFrom(dependency.TargetItemType);
                    return false;
                }
                catch (TypeLoadException)
                {
                    return true;
                }
            }

            public object Resolve(CreationContext context, ISubDependencyResolver contextHandlerResolver, ComponentModel model, DependencyModel dependency)
            {
                throw new NotSupportedException($"{dependency.TargetItemType} {NotBuiltHere}");
            }
        }
    }
}

namespace System.Windows
{
    /// <summary>
    /// Stands in for WPF's Application where Mono has none: the current one and its dispatcher.
    /// </summary>
    public class Application : Threading.DispatcherObject
    {
        public Application()
        {
            // WPF's Application makes the dispatcher of the thread that creates it.
            _ = Threading.Dispatcher.CurrentDispatcher;
            Current = this;
        }

        public static Application Current { get; private set; }
    }

    // Names only: the WPF bases and field types of the core's classes, which Windsor's scan for
    // the core's windows (CoreInstaller.RegisterViews) makes Mono lay out.
    public class Window : DependencyObject { }
    public struct Thickness { }
    public enum WindowState { }
}

namespace System.Windows.Controls
{
    public class UserControl : DependencyObject { }
    public class Canvas { }
    public class Grid { }
    public class Image { }
    public class StackPanel { }
}

namespace System.Windows.Markup
{
    public class ParserContext { }
}

namespace System.Windows.Media
{
    public struct Color { }
    public class Geometry { }
    public class RadialGradientBrush { }
}

namespace System.Windows.Shapes
{
    public class Ellipse { }
    public class Rectangle { }
}
