/*
 * Builds the Castle Windsor container that the interaction core resolves its services from, and
 * wraps it with resolve, install and dispose calls. The constructor first changes how the
 * container builds component models and resolves collections. It then registers platform facades,
 * the supplied dispatcher, user settings, the environment, input and state services, and the gaze,
 * screen and view-model components. Order matters only where an object is built eagerly:
 * RegisterInput creates the keyboard hook device by resolving services registered just before it.
 * User settings, the environment, the keyboard thread and the hook device are created here outside
 * the container, so DisposeManagedResources disposes them itself.
 */
namespace Tobii.EyeX.Interaction.Core
{
    using Caliburn.Micro;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Threading;

    using Castle.MicroKernel.ModelBuilder.Inspectors;
    using Castle.MicroKernel.Resolvers.SpecializedResolvers;
    using Castle.MicroKernel.Registration;
    using Castle.Windsor;

    using EyeX.Common;
    using Core.ClientAbstractions;
    using Core.FeatureToggling;
    using Core.ForegroundManager;
    using Core.Gaze;
    using Core.Input;
    using Core.Input.Mouse;
    using Core.Presence;
    using Core.ScreenRegionSelecting;
    using Core.ScreenRegionSelecting.Views;
    using Core.ScreenRegionSelecting.ViewModels;
    using Core.ViewModels;
    using Core.Utils;
    using Core.Win32;
    using EyeX.Common.Interop;
    using Tobii.Tech.NETCommon.Interop;
    using EyeX.Common.Presentation;
    using EyeX.Common.Win32;
    using EyeX.Common.Utils;
    using Client;
    using Client.Foundation.States;
    using EyeX.Foundation;
    using Interaction.Settings.Configuration;
    using Tobii.Tech.NETCommon.Input;
    using Tobii.Tech.NETCommon.Input.BackparsingEngine;
    using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis;
    using Tobii.Tech.NETCommon.Input.Injection;
    using Tobii.Tech.NETCommon.Input.Keyboard;
    using Tobii.Tech.NETCommon.Input.Mouse;
    using Tobii.Tech.NETCommon.Input.RawInput;
    using Tobii.Tech.NETCommon.Input.Threading;

    /// <summary>
    /// Responsible for registering dependencies, initializing things and so on.
    /// </summary>
    public class InteractionCoreContainer : DisposableBase
    {
        /// <summary>
        /// Public, so callers can register or resolve against Windsor directly; the Resolve,
        /// ResolveAll, GetInstance and GetAllInstances members simply pass through to it.
        /// </summary>
        public readonly WindsorContainer Container;
        private readonly UserSettings _userSettings;
        private readonly Client.Environment _environment;

        /// <summary>
        /// Created in RegisterInput and never handed to Windsor to build, so they are disposed by
        /// hand; the thread is passed into the hook device's constructor.
        /// </summary>
        private DispatcherWorkerThread _keyboardInputThread;
        private KeyboardHookDevice _keyboardHookDevice;

        public InteractionCoreContainer(Dispatcher dispatcher)
        {
            // Adds the assembly holding ScreenRegionSelectorViewModel to Caliburn.Micro's
            // AssemblySource, the set of assemblies Caliburn searches when locating views for view
            // models.
            AssemblySource.Instance.Add(Assembly.GetAssembly(typeof(ScreenRegionSelectorViewModel)));

            Container = new WindsorContainer();

            // Remove the PropertiesDependenciesModelInspector from the properties dependency resolving process in Castle.Windsor.
            var propertiesDependenciesModelInspector = Container.Kernel.ComponentModelBuilder.Contributors.
                OfType<PropertiesDependenciesModelInspector>().Single();
            // Without this inspector Windsor does not fill settable public properties, so
            // components get dependencies only through constructors; Single() throws if the
            // inspector is not present exactly once.
            Container.Kernel.ComponentModelBuilder.RemoveContributor(propertiesDependenciesModelInspector);

            // Lets constructors take arrays or IEnumerable of a service and receive every
            // registered implementation; allowEmptyCollections supplies an empty collection
            // instead of failing when none is registered.
            Container.Kernel.Resolver.AddSubResolver(
                new CollectionResolver(Container.Kernel, allowEmptyCollections: true));

            // Windsor's default lifestyle is singleton, so each of these is shared; only the two
            // throttled invokers are transient, giving each consumer its own instance. Same-named
            // User32Facade and ITimestamper types from different namespaces are registered side by
            // side as distinct services.
            Container.Register(
                Component.For<IWindowManager>().ImplementedBy<WindowManager>(),
                Component.For<IEventAggregator>().ImplementedBy<EventAggregator>(),
                Component.For<User32Facade>().ImplementedBy<User32>(),
                Component.For<Tobii.Common.Interop.User32Facade>().ImplementedBy<Tobii.Common.Interop.User32>(),
                Component.For<EyeX.Common.Interop.Kernel32Facade>().ImplementedBy<EyeX.Common.Interop.Kernel32>(),
                Component.For<PsApiFacade>().ImplementedBy<PsApi>(),
                Component.For<ForegroundWindowDetector>(),
                Component.For<IThrottledInvoker>().ImplementedBy<ThrottledInvoker>().LifestyleTransient(),
                Component.For<IThrottledDispatcherInvoker>().ImplementedBy<ThrottledDispatcherInvoker>().LifestyleTransient(),
                Component.For<Tech.NETCommon.Timing.ITimestamper>().ImplementedBy<Tech.NETCommon.Timing.Timestamper>(),
                Component.For<Tobii.Common.Timing.ITimestamper>().ImplementedBy<Tobii.Common.Timing.Timestamper>(),
                Component.For<Win32AccessibilityKeysManager>(),
                Component.For<IFeatureToggler>().ImplementedBy<FeatureToggler>(),
                Component.For<EyeX.Common.Utils.INativeWindowUtils>().ImplementedBy<NativeWindowUtils>()
                );

            // Components that take a Dispatcher receive the exact dispatcher passed to this
            // constructor.
            Container.Register(
                Component.For<Dispatcher>().Instance(dispatcher)
                );

            // Caliburn.Micro's Execute binds to the dispatcher of the thread running this
            // constructor, which is not necessarily the one passed in.
            Execute.InitializeWithDispatcher();

            // Create user settings instance.
            _userSettings = UserSettings.Create();

            // Register the singleton based on instance created locally above.
            Container.Register(Component.For<IUserSettings, UserSettings>().Instance(_userSettings));

            // Create and register the environment.
            _environment = Client.Environment.Initialize(LogHelper.LogFromContext);

            // Registered as an existing instance; Windsor does not dispose instances it did not
            // create, so this class disposes it in DisposeManagedResources.
            Container.Register(
                Component.For<Client.Environment>().Instance(_environment)
                );

            Container.Register(
                Component.For<DesktopManager>()
                );

            Container.Register(
                Component.For<DragAndDropManager>()
                );

            Container.Register(
                Component.For<TutorialsManager>()
                );

            // One CursorConcealManager singleton backs both the interface and the concrete type,
            // so resolving either returns the same object.
            Container.Register(
                Component.For<ICursorConcealManager, CursorConcealManager>().ImplementedBy<CursorConcealManager>()
                );

            // RegisterInput eagerly resolves IKeyboardStateReader and AggregatedAcquisitionProfile
            // to build the keyboard hook device, so those and whatever they depend on must be
            // resolvable at this point; later registrations are resolved lazily.
            RegisterInput();
            RegisterStateHelpers();

            Container.Register(
                Component.For<Mediation.IWindowManager>().ImplementedBy<Mediation.Win32CachedWindowManager>()
                );

            // One EyeTrackingScreenManager singleton serves all three screen interfaces.
            Container.Register(
                Component.For<IEyeTrackingScreenProvider, IEyeTrackingScreenManager, IScreenManager>().ImplementedBy<EyeTrackingScreenManager>()
                );

            Container.Register(
                Component.For<IGazeManager>().ImplementedBy<GazeManager>()
                );

            Container.Register(
                Component.For<ISlowFixationManager>().ImplementedBy<SlowFixationManager>()
                );

            Container.Register(
                Component.For<IEyePositionManager>().ImplementedBy<EyePositionManager>()
                );

            Container.Register(
                Component.For<IForegroundWindowManager>().ImplementedBy<ForegroundWindowManager>()
                );
                
            Container.Register(
                Component.For<ICommandSender>().ImplementedBy<CommandSender>()
                );

            Container.Register(
                Component.For<ScreenRegionSelector>(),
                Component.For<ScreenRegionSelectorView>(),
                Component.For<ScreenRegionSelectorViewModel>()
                );

            // IHighlightDisplay and HighlightViewModel resolve to the same singleton.
            Container.Register(
                Component.For<IHighlightDisplay, HighlightViewModel>().ImplementedBy<HighlightViewModel>()
                );

            Container.Register(
               Component.For<InteractorVisualizerViewModel>()
                );

            Container.Register(
                Component.For<FailedActionBehavior>()
                );

            Container.Register(
                Component.For<IForegroundWindowDetector>().ImplementedBy<EyeXForegroundWindowDetector>());
        }

        /// <summary>Resolves a single instance of the service.</summary>
        public T Resolve<T>()
        {
            // Goes through the Type overload so every single resolve takes one path, then casts
            // the untyped result.
            return (T)Resolve(typeof(T));
        }

        /// <summary>Resolves a single instance of the service.</summary>
        public object Resolve(Type service)
        {
            return Container.Resolve(service);
        }

        /// <summary>
        /// Resolves by registration key; Windsor throws if no component is registered under that
        /// key.
        /// </summary>
        public object Resolve(string key, Type service)
        {
            return Container.Resolve(key, service);
        }

        /// <summary>Resolves all instances of the service.</summary>
        public Array ResolveAll(Type service)
        {
            // Windsor returns an empty array, not null, when nothing is registered for the
            // service.
            return Container.ResolveAll(service);
        }

        /// <summary>
        /// Lets callers add further registrations through Windsor installers after construction.
        /// </summary>
        public void Install(params IWindsorInstaller[] installers)
        {
            Container.Install(installers);
        }

        /// <summary>
        /// All of these get the default singleton lifestyle, and none is resolved here, so their
        /// order among themselves does not matter.
        /// </summary>
        private void RegisterStateHelpers()
        {
            
            Container.Register(
                Component.For<GlobalEngineStates>()
            );

            Container.Register(
                Component.For<IEngineKeyBindings>().ImplementedBy<EngineKeyBindings>()
            );

            Container.Register(
                Component.For<IEngineActivationManager>().ImplementedBy<EngineActivationManager>()
            );

            Container.Register(
                Component.For<EyeTrackingDeviceStateObserver>()
            );

            Container.Register(
                Component.For<IPresenceManager>().ImplementedBy<PresenceManager>()
            );

            Container.Register(
                Component.For<FailedActionStateObserver>()
            );

            Container.Register(
                Component.For<ProfileNameStateObserver>()
            );

            Container.Register(
                Component.For<IEyeTrackingScreenBoundsProvider>().ImplementedBy<EyeTrackingScreenBoundsProvider>()
            );
        }

        /// <summary>
        /// The one registration step during construction that builds an object immediately: the
        /// keyboard hook device, which is then registered as a fixed instance.
        /// </summary>
        private void RegisterInput()
        {
            Container.Register(
                Component.For<IIgnoreInjectedKeysStrategy>().ImplementedBy<AlwaysIgnoreInjectedKeysStrategy>()
            );

            Container.Register(
                Component.For<IInputRequests>().ImplementedBy<InputRequests>()
                );

            Container.Register(
                Component.For<IInputInjector>().ImplementedBy<InputInjector>()
                );

            Container.Register(
                Component.For<HotKeyManager>()
                );

            Container.Register(
                Component.For<InputAcquisitionProfile>()
                );

            Container.Register(
                Component.For<AggregatedAcquisitionProfile>()
                );

            // Register the MouseRawInputProvider.
            Container.Register(
                Component.For<MouseRawInputProvider>()
                );

            // Register mouse hook device.
            Container.Register(
                Component.For<IMouse>().ImplementedBy<RawInputMouseHookDevice>()
                );

            // Register keyboard hook device.
            Container.Register(Component.For<IKeyboardStateReader, KeyboardStateReader>());

            // Create keyboard input thread.
            _keyboardInputThread = new DispatcherWorkerThread("Keyboard Input thread", null);
            // Resolving here creates the KeyboardStateReader and AggregatedAcquisitionProfile
            // singletons now, so the hook device shares the same instances any later consumer
            // receives.
            _keyboardHookDevice = new KeyboardHookDevice(_keyboardInputThread, Container.Resolve<IKeyboardStateReader>(), Container.Resolve<AggregatedAcquisitionProfile>());
            // Every IKeyboard consumer receives this one prebuilt device.
            Container.Register(
                Component.For<IKeyboard>().Instance(_keyboardHookDevice)
                );

            Container.Register(
                Component.For<MouseCursorConcealer>()
                );

            Container.Register(
                Component.For<IInputEngine>().ImplementedBy<InputEngine>()
                );

            Container.Register(
                Component.For<IMouseEmulator>().ImplementedBy<MouseEmulator>()
                );
        }

        /// <summary>
        /// A null or empty key resolves by type alone; any other key resolves by key and type.
        /// Example: GetInstance(typeof(IGazeManager), "") returns the GazeManager singleton.
        /// </summary>
        public object GetInstance(Type serviceType, string key)
        {
            var service = string.IsNullOrEmpty(key) ? Container.Resolve(serviceType) : Container.Resolve(key, serviceType);
            return service;
        }

        public IEnumerable<object> GetAllInstances(Type serviceType)
        {
            // Cast<object> exposes the Array from ResolveAll as a lazily enumerated sequence; the
            // components themselves are already resolved.
            return Container.ResolveAll(serviceType).Cast<object>();
        }

        /// <summary>
        /// Disposing the container releases the components it built; settings, environment,
        /// keyboard thread and hook device were supplied as instances or never registered, so each
        /// is disposed explicitly.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            // Cleanup.
            if (Container != null)
            {
                Container.Dispose();
            }

            if (_userSettings != null)
            {
                _userSettings.Dispose();
            }

            if (_environment != null)
            {
                _environment.Dispose();
            }

            if (_keyboardInputThread != null)
            {
                _keyboardInputThread.Dispose();
            }

            if (_keyboardHookDevice != null)
            {
                _keyboardHookDevice.Dispose();
            }
        }

    }
}
