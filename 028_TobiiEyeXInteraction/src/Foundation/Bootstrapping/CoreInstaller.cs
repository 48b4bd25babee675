/*
 * Configures the Castle Windsor container for the interaction host. Install registers core
 * services in one batch: Win32 facades, settings, screens, statistics, licensing, IPC and avatar
 * services. It then hands off to helper methods for the feature API and device streams, the
 * interaction settings IPC side, input devices and WPF windows. Most components keep Windsor's
 * default singleton lifestyle, so every consumer of a service shares one instance; a few are
 * marked transient. Factory-registered services are built only when first resolved. Their chain
 * starts at the StreamEngineApi singleton behind IDevicesAndStreams, which feeds the low-power
 * sensor choice, the head pose proxy streams, the display attention stream and the feature API.
 */
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Caliburn.Micro;
using Castle.Core;
using Castle.MicroKernel;
using Castle.MicroKernel.Context;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using JetBrains.Annotations;
using Tobii.AvatarCommunication.CommunicationApis;
using Tobii.AvatarCommunication.Host;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Processes;
using Tobii.EyeX.Interaction.Core.Input.Raw;
using Tobii.EyeX.Interaction.Core.Screentime;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.Core.Snapping;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Core.Utils.Threading;
using Tobii.EyeX.Interaction.Core.ViewModels;
using Tobii.EyeX.Interaction.Core.Win32;
using Tobii.EyeX.Interaction.Core.Views;
using Tobii.EyeX.Interaction.Core.Visualizers;
using Tobii.EyeX.Interaction.Core.WindowsEvents;
using Tobii.EyeX.Interaction.Foundation.BatterySaverMode;
using Tobii.EyeX.Interaction.Foundation.Constraints;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Foundation.EngineStates;
using Tobii.EyeX.Interaction.Foundation.EyePositioning;
using Tobii.EyeX.Interaction.Foundation.ExperienceAppCommunication;
using Tobii.EyeX.Interaction.Foundation.ExperienceAppCommunication.Notifications;
using Tobii.EyeX.Interaction.Foundation.FeatureToggling;
using Tobii.EyeX.Interaction.Foundation.ForegroundManager;
using Tobii.EyeX.Interaction.Foundation.Input;
using Tobii.EyeX.Interaction.Foundation.Input.Mouse;
using Tobii.EyeX.Interaction.Foundation.InternalEvents;
using Tobii.EyeX.Interaction.Foundation.Localization;
using Tobii.EyeX.Interaction.Foundation.PowerManagementNativeMethods;
using Tobii.EyeX.Interaction.Foundation.Settings;
using Tobii.EyeX.Interaction.Settings;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Experience.Logging;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Logging.Statistics;
using Tobii.Experience.Streaming.Actions.DimScreen;
using Tobii.Experience.Streaming.Actions.ImageModifications;
using Tobii.Experience.Streaming.Actions.PrivacyBlur;
using Tobii.Experience.Streaming.Api;
using Tobii.Experience.Streaming.Definitions;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.DeviceAdapter.OtherSensors;
using Tobii.Experience.Streaming.DeviceAdapter.Util;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.FaceIdEnrollment;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.PauseResumeDevice;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedHeadPose;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention;
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention.Direction;
using Tobii.Experience.Streaming.Domain.Streams.VirtualCamera;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Experience.Streaming.WindowsAdapter;
using Tobii.Experience.Streaming.WindowsAdapter.Core;
using Tobii.Experience.Streaming.WindowsAdapter.Core.PowerManagementNativeMethods;
using Tobii.Experience.Streaming.WindowsAdapter.HidInput;
using Tobii.Experience.Streaming.WindowsAdapter.UserSession;
using Tobii.Experience.Streaming.WindowsAdapter.VCamState;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Eula;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Acquisition;
using Tobii.Tech.NETCommon.Input.Gamepad;
using Tobii.Tech.NETCommon.Input.Injection;
using Tobii.Tech.NETCommon.Input.Joystick;
using Tobii.Tech.NETCommon.Input.Keyboard;
using Tobii.Tech.NETCommon.Input.RawInput;
using Tobii.Tech.NETCommon.Input.Threading;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.IO;
using Tobii.Tech.NETCommon.Processes;
using Tobii.Tech.NETCommon.Registry;
using Tobii.Tech.NETCommon.Registry.Driver;
using Tobii.Tech.NETCommon.Threading;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.DisplayRotation;
using Tobii.Tech.NETCommon.UWP;
using System.Diagnostics.CodeAnalysis;
using VCamInterfaceWrapper;
using IInvoker = Tobii.Tech.NETCommon.TrackingDevice.API.IInvoker;
using Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;
using ProcessInfoFactory = Tobii.EyeX.Common.ProcessInfoFactory;
using IRegistryMonitorFactory = Tobii.EyeX.Interaction.Core.Utils.IRegistryMonitorFactory;
using RegistryMonitorFactory = Tobii.EyeX.Interaction.Core.Utils.RegistryMonitorFactory;
using EnvironmentHelper = Tobii.Experience.Streaming.WindowsAdapter.Core.EnvironmentHelper;
using IUserNameProvider = Tobii.Experience.Streaming.DeviceAdapter.Util.IUserNameProvider;
using ILicenseProvider = Tobii.Experience.Streaming.Definitions.ILicenseProvider;
using LicenseProvider = Tobii.Experience.Streaming.DeviceAdapter.Util.LicenseProvider;

namespace Tobii.EyeX.Interaction.Foundation.Bootstrapping
{
    /// <summary>
    /// Windsor installer that Windsor calls through IWindsorInstaller.Install; it holds no state of
    /// its own, so all shared objects live in the container it is given.
    /// </summary>
    public class CoreInstaller : IWindsorInstaller
    {
        /// <summary>
        /// Must run on a thread where a WPF Application already exists, because the first
        /// registration reads Application.Current.Dispatcher; with no Application,
        /// Application.Current is null and the call throws before anything is registered.
        /// </summary>
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // Gives Caliburn.Micro the assembly that holds DockVisualizationView, so view models
            // registered below can be matched to their views in that assembly.
            CaliburnHelper.AddAllViewsInAssemblyContaining(typeof(DockVisualizationView));
            
            // IPC connection with Foundation requires process binaries path to match Configuration path
            // Otherwise IPC fails with 'Access denied' error
            ProcessUserHelper.GetSystemConfigurationPath(out var systemConfigurationFilePath, null, uint.MaxValue, null);
            
            // One Register call with many descriptors; services listed together in a single For,
            // such as IUserSettings and IExtendedSettings, share one component and so one
            // instance. Components without ImplementedBy are concrete classes serving as their own
            // implementation. IsFallback entries are used only when no other component for the
            // same service is registered, letting other installers override them.
            container.Register(Component.For<Dispatcher>().Instance(Application.Current.Dispatcher),
                               Component.For<WinEventWatcher>(),
                               Component.For<IWindowManager>().ImplementedBy<WindowManager>(),
                               Component.For<IEventAggregator>().ImplementedBy<EventAggregator>(),
                               Component.For<User32Facade>().ImplementedBy<User32>(),
                               Component.For<Kernel32Facade>().ImplementedBy<Kernel32>(),
                               Component.For<PsApiFacade>().ImplementedBy<PsApi>(),
                               Component.For<NtdllFacade>().ImplementedBy<Ntdll>(),
                               Component.For<IThrottledInvoker>().ImplementedBy<ThrottledInvoker>().LifestyleTransient(),
                               Component.For<IThrottledDispatcherInvoker>().ImplementedBy<ThrottledDispatcherInvoker>().LifestyleTransient(),
                               Component.For<ITimestamper>().ImplementedBy<Timestamper>(),
                               Component.For<INativeWindowUtils>().ImplementedBy<NativeWindowUtils>(),
                               Component.For<ISettingsProvidersFactory>().ImplementedBy<SettingsProvidersFactory>(),
                               Component.For<ISettingsProvider>().ImplementedBy<RegistrySettingsProvider>(),
                               Component.For<IUserSettings, IExtendedSettings>().ImplementedBy<UserSettings>(),
                               Component.For<IForegroundWindowDetector>().ImplementedBy<EyeXForegroundWindowDetector>(),
                               Component.For<DesktopManager>(),
                               Component.For<IDragAndDropManager>().ImplementedBy<DragAndDropManager>(),
                               Component.For<ProcessInfoFactory>(),
                               Component.For<IFeatureToggler>().ImplementedBy<FeatureToggler>(),
                               Component.For<IAvailabilityController>().ImplementedBy<AvailabilityController>(),
                               Component.For<IAvailabilityControllerExtensionsWrapper>().ImplementedBy<AvailabilityControllerExtensionsExtensionsWrapper>(),
                               Component.For<IConstraintFactoryManager>().Instance(new ContainerConstraintFactoryManager(container)),
                               Component.For<IHighlightDisplay>().ImplementedBy<HighlightViewModel>(),
                               Component.For<IDockVisualizer>().ImplementedBy<DockVisualizationViewModel>(),
                               Component.For<ITouchVisualization>().ImplementedBy<TouchVisualization>(),
                               Component.For<IGazeTraceVisualization>().ImplementedBy<GazeTraceVisualization>(),
                               // The window itself is registered with the other windows (RegisterViews).
                               Component.For<ITouchVisualizationWindow>().UsingFactoryMethod(kernel => kernel.Resolve<TouchVisualizationWindow>()),
                               Component.For<IInputEmulationProvider>().ImplementedBy<InputEmulationProvider>(),
                               Component.For<IMouseEmulator>().ImplementedBy<MouseEmulator>(),
                               Component.For<ICursorConcealManager, CursorConcealManager>().ImplementedBy<CursorConcealManager>(),
                               Component.For<ICursorPositionManager>().ImplementedBy<CursorPositionManager>(),
                               Component.For<ICursorPositionAccessor>().ImplementedBy<WindowsCursorPositionAccessor>(),
                               Component.For<IWindowLocator>().ImplementedBy<WindowLocator>(),
                               Component.For<IProcessManager>().ImplementedBy<ProcessManager>(),
                               Component.For<IWindowInfoManager>().ImplementedBy<WindowInfoManager>(),
                               Component.For<IWindowInfoFactory>().ImplementedBy<WindowInfoFactory>(),
                               Component.For<Tobii.EyeX.Interaction.Core.Input.Generic.IGenericPanRunnerFactory>().ImplementedBy<Tobii.EyeX.Interaction.Core.Input.Generic.GenericPanRunnerFactory>(),
                               Component.For<Tobii.EyeX.Interaction.Core.ForegroundManager.IForegroundWindowManager>().ImplementedBy<Tobii.EyeX.Interaction.Core.ForegroundManager.ForegroundWindowManager>(),
                               Component.For<IInteractorVisualizer, InteractorVisualizerViewModel>().ImplementedBy<InteractorVisualizerViewModel>(),
                               Component.For<IThreadDispatcherPool>().ImplementedBy<ThreadDispatcherPool>(),
                               Component.For<NativeScreenshotProvider>(),
                               Component.For<WindowsLocalizedStrings>(),
                               Component.For<FocusChangesListener>(),
                               Component.For<GetWindowsReleaseStrategy>(),
                               Component.For<ITimeProvider>().ImplementedBy<DefaultTimeProvider>(),
                               Component.For<ITimerFactory>().ImplementedBy<DefaultTimerFactory>(),
                               Component.For<IThreadSleeper>().ImplementedBy<ThreadSleeper>().LifestyleSingleton(),
                               Component.For<IProcessNameProvider>().ImplementedBy<ProcessNameProvider>().LifestyleTransient(),
                               Component.For<IGetWindowsVersionStrategy>().ImplementedBy<GetWindowsVersionStrategy>(),
                               Component.For<IGetDisplayConfigurationStrategy>().ImplementedBy<GetDisplayConfigurationStrategy>(),
                               Component.For<IGetWindowsHelloStateStrategy>().ImplementedBy<GetWindowsHelloStateStrategy>(),
                               Component.For<IProcessPriorityDispatcher>().ImplementedBy<ProcessPriorityDispatcher>(),
                               Component.For<IWindowInformation>().ImplementedBy<WindowInformationCached>(),
                               Component.For<IMouseWarpabilityProvider>().ImplementedBy<MouseWarpabilityProvider>(),
                               Component.For<ISystemLauncher>().ImplementedBy<SystemLauncher>(),
                               Component.For<IScreenManager, IEyeTrackingScreenProvider, EyeTrackingScreenManager, ICurrentScreenConfigurationProvider>().ImplementedBy<EyeTrackingScreenManager>(),
                               Component.For<IEyeTrackingScreenBoundsProvider>().ImplementedBy<EyeTrackingScreenBoundsProvider>(),
                               Component.For<ISnappingConfigurationProvider>().ImplementedBy<TrackedScreenSnappingConfigurationProvider>(),
                               Component.For<IEventPublisher>().ImplementedBy<EventPublisher>(),
                               Component.For<IAssemblyVersionProvider>().ImplementedBy<AssemblyVersionProvider>(),
                               Component.For<IUsageStatisticsFactory>().ImplementedBy<UsageStatisticsFactory>(),
                               Component.For<IStatisticsRecorder, IRecordStatistics, IRecordSessionStatistics>().ImplementedBy<StatisticsRecorder>().LifestyleSingleton().IsFallback(),
                               Component.For<IDeviceWatcher>().ImplementedBy<DeviceWatcher>().LifestyleSingleton(),
                               Component.For<IEyesPositioningParametersCalculator>().ImplementedBy<EyesPositioningParametersCalculator>().IsFallback(),
                               Component.For<IWinApiPowerManagementWrapper>().ImplementedBy<WinApiPowerManagementWrapper>().LifestyleSingleton(),
                               Component.For<IPowerModeWatcher>().ImplementedBy<PowerModeWatcher>().LifestyleSingleton(),
                               Component.For<IBatterySaverModeWatcher, IBatterySaverModeHandler>().ImplementedBy<BatterySaverModeWatcher>().LifestyleSingleton(),
                               Component.For<IStatisticsRecorderScheduler>().ImplementedBy<StatisticsRecorderScheduler>().LifestyleSingleton(),
                               Component.For<StatisticsKeyLastRecordingTimeAccessor>().ImplementedBy<StatisticsKeyLastRecordingTimeAccessor>().LifestyleSingleton(),
                               Component.For<IRegistryHelper>().ImplementedBy<RegistryHelper>().LifestyleTransient(),
                               Component.For<IRegistryMonitorFactory>().ImplementedBy<RegistryMonitorFactory>().LifestyleSingleton(),
                               Component.For<IFeatureLicenseProvider>().ImplementedBy<FeatureLicenseProvider>().LifestyleSingleton(),
                               Component.For<ILicenseInfoProvider>().ImplementedBy<LicenseInfoProvider>().LifestyleSingleton(),
                               Component.For<IScreentimeIpcServer>().ImplementedBy<ScreentimeIpcServer>(),
                               Component.For<IScreentimeCommandStateObserver>().ImplementedBy<ScreentimeCommandStateObserver>(),
                               Component.For<IScreentimeCommandHandler>().ImplementedBy<ScreentimeCommandHandler>(),
                               Component.For<IConnectionStateProvider>().ImplementedBy<ConnectionStateProvider>(),
                               Component.For<IEulaWatcher>().ImplementedBy<EulaWatcher>().LifestyleSingleton(),
                               Component.For<IExperienceAppLocalSettings>().ImplementedBy<ExperienceAppLocalSettings>().LifestyleSingleton(),
                               Component.For<ICanUseKeyboardLight>().ImplementedBy<GetKeyboardLightStrategy>(),
                               Component.For<IInvoker>().ImplementedBy<Invoker>().LifestyleSingleton(),
                               Component.For<IStreamManager>().ImplementedBy<TrackingDeviceContext>().LifestyleSingleton(),
                               Component.For<IDiagnosticsProvider>().ImplementedBy<DiagnosticsProvider>().LifestyleSingleton(),
                               Component.For<IDeviceStreamStateObserver>().ImplementedBy<DeviceStreamStateObserver>().LifestyleSingleton().IsFallback(),
                               Component.For<IWindowsDriverHelper>().ImplementedBy<WindowsDriverHelper>(),
                               Component.For<IDisplayRotationDetector>().ImplementedBy<DisplayRotationDetector>(),
                               Component.For<IDisplayRotationStatisticsWatcher>().ImplementedBy<DisplayRotationStatisticsWatcher>(),
                               Component.For<IMonitorInfoReader>().ImplementedBy<MonitorInfoReader>(),
                               Component.For<IEdidDataInfoReader>().ImplementedBy<EdidDataInfoReader>(),
                               Component.For<IWindowsStoreAppHelper>().ImplementedBy<WindowsStoreAppHelper>(),
                               Component.For<ISnoozeHandler>().ImplementedBy<SnoozeHandler>(),
                               Component.For<BatterySaverStateHandler>().ImplementedBy<BatterySaverStateHandler>().LifestyleSingleton(),
                               Component.For<IEnvironmentHelper>().ImplementedBy<EnvironmentHelper>().LifestyleSingleton(),
                               Component.For<IFileSystem>().ImplementedBy<FileSystem>(),
                               Component.For<IEventWaitHandleWrapper>().ImplementedBy<EventWaitHandleWrapper>().LifestyleSingleton(),
                               Component.For<ICommunicationApiFactory>().ImplementedBy<CommunicationApiFactory>().LifestyleSingleton(),
                               Component.For<IAvatarProcessLocator>().ImplementedBy<AvatarProcessLocator>().LifestyleSingleton(),
                               Component.For<IAvatarProcessRunner>().ImplementedBy<AvatarProcessRunner>().LifestyleSingleton(),
                               Component.For<ISystemConfigurationHelper>().ImplementedBy<SystemConfigurationHelper>().LifestyleSingleton()
                                   .DynamicParameters((kernel, parameters) => {
                                       // DynamicParameters runs on each resolution and supplies
                                       // the constructor argument named systemConfigurationPath
                                       // from the path captured above; since the component is a
                                       // singleton this happens once, and renaming that
                                       // constructor parameter would leave the value unsupplied.
                                       parameters["systemConfigurationPath"] = systemConfigurationFilePath;
                                   }),
                               Component.For<IDriverAccountProvider>().ImplementedBy<DriverAccountProvider>().Named("DriverAccountProvider")
            );

            // The helpers below only add registrations. Factory-built components resolve their
            // dependencies lazily, so a factory here may depend on services registered in a later
            // helper, just as ITouchVisualizationWindow depends on windows registered in
            // RegisterViews.
            RegisterFeatureAPI(container);
            
            RegisterStreams(container);
            
            RegisterExperienceAppIPCInstaller(container);
            
            RegisterInput(container);
            
            RegisterViews(container);
        }

        /// <summary>
        /// Registers the four aggregated availability streams as factory-built singletons. Display
        /// attention depends on the head position and head rotation streams, so resolving it first
        /// pulls those two in through the container and they are shared with any other consumer.
        /// </summary>
        private void RegisterStreams(IWindsorContainer container)
        {
            // Registered before the streams it consumes, which is fine because
            // CreateDisplayAttentionStream runs only at first resolution, by which point all four
            // registrations exist.
            container.Register(
                Component
                    .For<IAvailabilityStream<DisplayAttentionData>>()
                    .UsingFactoryMethod(() => CreateDisplayAttentionStream(container))
            );
            
            container.Register(
                Component
                    .For<IAvailabilityStream<HeadRotationData>>()
                    .UsingFactoryMethod(() => CreateAggregatedHeadRotationStream(container))
            );
            
            container.Register(
                Component
                    .For<IAvailabilityStream<HeadPositionData>>()
                    .UsingFactoryMethod(() => CreateAggregatedHeadPositionStream(container))
            );
            
            // The display id stream is not wrapped; the factory passes through the instance
            // exposed by the device streams.
            container.Register(
                Component
                    .For<IAvailabilityStream<DisplayId>>()
                    .UsingFactoryMethod(() => CreateDisplayIdStream(container))
            );
        }

        /// <summary>
        /// Registers the device-adapter and feature layer: device selection, stream engine wrapper,
        /// session and power watchers, virtual camera, image modification, screen dimming, privacy
        /// blur and brightness services. It then adds factory registrations that expose parts of
        /// the shared IDevicesAndStreams and IFeatureApi objects as their own services.
        /// </summary>
        private void RegisterFeatureAPI(IWindsorContainer container)
        {   
            container.Register(
                Component.For<IDeviceSelectionFactory>().ImplementedBy<TobiiDefaultDeviceSelectionFactory>().LifestyleSingleton(),
                Component.For<ICallerFactory>().ImplementedBy<ThreadCallerFactory>().LifestyleSingleton(),
                Component.For<IStreamEngineWrapperFactory>().ImplementedBy<StreamEngineWrapperFactory>().LifestyleSingleton(),
                Component.For<IUserNameProvider>().ImplementedBy<UserNameProvider>().LifestyleSingleton(),
                Component.For<ILicenseProvider>().ImplementedBy<LicenseProvider>().LifestyleSingleton(),
                Component.For<ISessionWatcher>().ImplementedBy<SessionWatcher>().LifestyleSingleton(),
                Component.For<IPowerSettingsWatcher>().ImplementedBy<PowerSettingsWatcher>().LifestyleSingleton(),
                Component.For<ILastInputProvider>().ImplementedBy<LastInputProvider>(),
                Component.For<IDisplayRequiredFlag>().ImplementedBy<DisplayRequiredFlag>().LifestyleSingleton(),
                Component.For<IVCamInterface>().ImplementedBy<VCamInterface>(),
                Component.For<IVCamStateWatcher>().ImplementedBy<VCamStateWatcher>().LifestyleSingleton(),
                Component.For<IVCamInterfaceManager>().ImplementedBy<VCamInterfaceManager>().LifestyleSingleton(),
                Component.For<IVirtualCameraConfigProvider>().ImplementedBy<ResourceVirtualCameraConfigProvider>().LifestyleSingleton(),
                Component.For<IImageModification>().ImplementedBy<ImageModification>(),
                Component.For<IAvatarHost>().ImplementedBy<AvatarHost>(),
                Component.For<IScreenDimmerFactory>().ImplementedBy<DefaultScreenDimmerFactory>(),
                Component.For<IPrivacyBlurManager>().ImplementedBy<BlurManager>(),
                Component.For<IBlurScreenFactory>().ImplementedBy<DefaultBlurScreenFactory>(),
                Component.For<IDimmableScreenFactory>().ImplementedBy<DimmableScreenFactory>(),
                Component.For<IDimmableScreensManager>().ImplementedBy<DimmableScreensManager>(),
                Component.For<IWmiBrightnessHandler>().ImplementedBy<WmiBrightnessHandler>().LifestyleSingleton(),
                Component.For<ICameraImageFactory>().ImplementedBy<CameraImageFactory>().LifestyleSingleton()
                );
            
            // StreamEngineApi is the singleton behind IDevicesAndStreams, and every stream factory
            // in this class reads DeviceStreams or CommandInterfaces from it. Its constructor
            // argument named extendedCapabilitiesCheck is forced to false on resolution.
            container.Register(Component.For<IDevicesAndStreams>().ImplementedBy<StreamEngineApi>().LifestyleSingleton()
                .DynamicParameters((kernel, parameters) => {
                    parameters["extendedCapabilitiesCheck"] = false;
                })
            );
            
            // Which low-power sensor implementation is used is decided once, at first resolution,
            // from the license checks in CreateLowPowerSensor; later license changes do not swap
            // the singleton.
            container.Register(
                Component
                    .For<ILowPowerSensorStreams>()
                    .UsingFactoryMethod(() => CreateLowPowerSensor(container))
            );

            // The feature API is assembled by hand in CreateFeatureApi rather than by constructor
            // injection, because two of its arguments are sub-objects of IDevicesAndStreams and
            // several others are created fresh.
            container.Register(
                Component
                    .For<IFeatureApi>()
                    .UsingFactoryMethod(() => CreateFeatureApi(container))
            );

            // Resolving IFaceIdEnrollmentHandler forces construction of the whole FeatureApi and
            // returns the handler it owns, so both services refer to the same handler object.
            container.Register(
                Component
                    .For<IFaceIdEnrollmentHandler>()
                    .UsingFactoryMethod(() => container.Resolve<IFeatureApi>().FaceIdEnrollmentHandler)
            );

            // The pause/resume handler comes from the command interfaces of the shared
            // IDevicesAndStreams singleton, not from the feature API.
            container.Register(
                Component
                    .For<IPauseResumeDeviceHandler>()
                    .UsingFactoryMethod(() => container.Resolve<IDevicesAndStreams>().CommandInterfaces.PauseResumeDeviceHandler)
            );
        }

        /// <summary>
        /// Called only through the factory lambda in RegisterStreams; UsedImplicitly keeps code
        /// analysis from flagging it.
        /// </summary>
        [UsedImplicitly]
        private IAvailabilityStream<DisplayId> CreateDisplayIdStream(IWindsorContainer container)
        {
            // Returns the display id stream already owned by the device streams, so every consumer
            // sees the same object that the low-power sensor and display attention stream also
            // receive.
            return container.Resolve<IDevicesAndStreams>().DeviceStreams.DisplayId;
        }
        
        /// <summary>
        /// Builds the aggregated head rotation stream from three sources: the low-power sensor's
        /// head pose, the device's low-frequency head rotation, and the full head pose stream.
        /// Resolving ILowPowerSensorStreams here may trigger the license-based sensor choice if
        /// nothing resolved it earlier.
        /// </summary>
        [UsedImplicitly]
        private IAvailabilityStream<HeadRotationData> CreateAggregatedHeadRotationStream(IWindsorContainer container)
        {
            var devicesAndStreams = container.Resolve<IDevicesAndStreams>();
            // Each proxy stream gets two newly created DirectInvocationExecutor instances; the
            // same argument pattern is repeated in the head position and display attention
            // factories.
            return new HeadRotationProxyStream(container.Resolve<ILowPowerSensorStreams>().LowPowerHeadPose,
                devicesAndStreams.DeviceStreams.LowFreqHeadRotation,
                devicesAndStreams.DeviceStreams.HeadPose,
                new DirectInvocationExecutor(null),
                new DirectInvocationExecutor(null));
        }
        
        /// <summary>
        /// Mirror of the rotation factory for position data: same low-power head pose and full head
        /// pose sources, with the low-frequency head position stream in the middle slot.
        /// </summary>
        [UsedImplicitly]
        private IAvailabilityStream<HeadPositionData> CreateAggregatedHeadPositionStream(IWindsorContainer container)
        {
            var devicesAndStreams = container.Resolve<IDevicesAndStreams>();
            return new HeadPositionProxyStream(container.Resolve<ILowPowerSensorStreams>().LowPowerHeadPose,
                devicesAndStreams.DeviceStreams.LowFreqHeadPosition, 
                devicesAndStreams.DeviceStreams.HeadPose,
                new DirectInvocationExecutor(null),
                new DirectInvocationExecutor(null));
        }
        
        /// <summary>
        /// Builds the display attention stream from the container's aggregated head position and
        /// rotation streams plus the device display id stream, a timer factory, a direction
        /// algorithm factory and the screen manager.
        /// </summary>
        [UsedImplicitly]
        private IAvailabilityStream<DisplayAttentionData> CreateDisplayAttentionStream(IWindsorContainer container)
        {
            var devicesAndStreams = container.Resolve<IDevicesAndStreams>();
            // Resolving the two head streams through the container, rather than calling their
            // factory methods directly, reuses the registered singletons instead of building
            // second copies.
            return new DisplayAttentionStream(container.Resolve<IAvailabilityStream<HeadPositionData>>(),
                container.Resolve<IAvailabilityStream<HeadRotationData>>(),
                devicesAndStreams.DeviceStreams.DisplayId,
                container.Resolve<ITimerFactory>(),
                container.Resolve<IDirectionAlgorithmFactory>(),
                container.Resolve<IScreenManager>(),
                new DirectInvocationExecutor(null),
                new DirectInvocationExecutor(null));
        }

        /// <summary>
        /// Picks the low-power sensor implementation from two feature licenses, checked by their
        /// fixed identifiers through IFeatureLicenseProvider.
        /// </summary>
        [UsedImplicitly]
        private ILowPowerSensorStreams CreateLowPowerSensor(IWindsorContainer container)
        {
            var licenseProvider = container.Resolve<IFeatureLicenseProvider>();
            var hasAltekLicense = licenseProvider.HasLicense("1707edf3-bc71-4210-a9b8-2c547a36e5f3");
            var hasPresenceSensorLicence = licenseProvider.HasLicense("e94f47fe-7ef8-4a1f-81e0-649c9a25104b");

            // Trace of the choice: first license present gives the device-adapter LowPowerSensor
            // whatever the second license says; first absent and second present gives the presence
            // sensor; both absent gives NullLowPowerSensor, so consumers always receive a non-null
            // ILowPowerSensorStreams.
            if (!hasAltekLicense)
                return !hasPresenceSensorLicence 
                    ? new NullLowPowerSensor() 
                    : (ILowPowerSensorStreams)new Tobii.Experience.Streaming.DeviceAdapter.OtherSensors.WinPresenceSensor.PresenceSensor();

            // Only this branch needs container services: it takes the timer factory, screen
            // manager and shared display id stream, so resolving it also builds
            // IDevicesAndStreams.
            return new Tobii.Experience.Streaming.DeviceAdapter.OtherSensors.Altek.LowPowerSensor(container.Resolve<ITimerFactory>(), container.Resolve<IScreenManager>(),
                container.Resolve<IDevicesAndStreams>().DeviceStreams.DisplayId);
        }
        
        /// <summary>
        /// Assembles FeatureApi from a new settings object and many container services.
        /// WindowsLocker and VirtualStreamFactory are created here rather than resolved, so each
        /// FeatureApi construction gets its own instances. Because IFeatureApi is a singleton this
        /// runs once.
        /// </summary>
        private FeatureApi CreateFeatureApi(IWindsorContainer container)
        {
            // IDevicesAndStreams is resolved twice in this argument list, but as a singleton both
            // calls return the same instance, so DeviceStreams and CommandInterfaces come from one
            // device context.
            return new FeatureApi(new FeatureApiSettings(), 
                container.Resolve<IDevicesAndStreams>().DeviceStreams,
                container.Resolve<IDevicesAndStreams>().CommandInterfaces, 
                container.Resolve<ILowPowerSensorStreams>(), 
                container.Resolve<ISessionWatcher>(), 
                container.Resolve<IPowerSettingsWatcher>(), 
                container.Resolve<ILastInputProvider>(), 
                container.Resolve<IDisplayRequiredFlag>(), 
                container.Resolve<IEnvironmentHelper>(), 
                new WindowsLocker(container.Resolve<User32Facade>()), 
                container.Resolve<IScreenDimmerFactory>(), 
                container.Resolve<IPrivacyBlurManager>(), 
                container.Resolve<ITimerFactory>(), 
                container.Resolve<ILoggerProvider>(), 
                new VirtualStreamFactory(container.Resolve<ICameraImageFactory>(), container.Resolve<ILastInputProvider>(), container.Resolve<ITimerFactory>()), 
                container.Resolve<IImageModification>(), 
                container.Resolve<IVCamInterfaceManager>(), 
                container.Resolve<IScreenManager>(), 
                container.Resolve<IAvatarHost>());
        }
        
        /// <summary>
        /// Scans the assembly that contains DefaultHighlightView and registers every class deriving
        /// from WPF Window as a service of its own type with singleton lifestyle, so each window
        /// type is created once and reused. TouchVisualizationWindow, which the earlier
        /// ITouchVisualizationWindow factory resolves, is registered here.
        /// </summary>
        private void RegisterViews(IWindsorContainer container)
        {
            container.Register(
                Classes.FromAssemblyContaining<DefaultHighlightView>()
                    .BasedOn<Window>()
                    .WithServiceSelf()
                    .LifestyleSingleton()
            );
        }
        
        /// <summary>
        /// Registers keyboard, joystick, gamepad and mouse input services, input injection, hot
        /// keys and acquisition profiles, all with the default singleton lifestyle.
        /// </summary>
        private void RegisterInput(IWindsorContainer container)
        {
            // Injected key events are handled by the always-ignore strategy for this host.
            container.Register(Component.For<IIgnoreInjectedKeysStrategy>().ImplementedBy<AlwaysIgnoreInjectedKeysStrategy>());

            container.Register(Component.For<IInputRequests>().ImplementedBy<InputRequests>());

            container.Register(Component.For<IInputInjector>().ImplementedBy<InputInjector>());
            
            container.Register(Component.For<HotKeyManager>());
            container.Register(Component.For<InputAcquisitionProfile>());
            // AggregatedAcquisitionProfile is a singleton, so the keyboard hook device built in
            // CreateKeyboardHookDevice shares the same profile instance as any other consumer.
            container.Register(Component.For<AggregatedAcquisitionProfile>());
            
            container.Register(Component.For<JoystickRawInputProvider>());
            container.Register(Component.For<GamepadRawInputProvider>());

            // Both services share one component, so code asking for the interface and code asking
            // for the concrete reader get the same object, the one also handed to the keyboard
            // hook device.
            container.Register(Component.For<IKeyboardStateReader, KeyboardStateReader>());
            // The keyboard is built by hand so it can be given its own worker thread; as a
            // singleton, the factory and therefore that thread creation run once.
            container.Register(Component.For<IKeyboard>().UsingFactoryMethod(() => CreateKeyboardHookDevice(container)));
            container.Register(Component.For<IJoystick>().ImplementedBy<RawInputJoystickDevice>());
            container.Register(Component.For<IGamepad>().ImplementedBy<RawInputGamepadDevice>());
            container.Register(Component.For<MouseCursorConcealer>());
            container.Register(Component.For<IInputEngine>().ImplementedBy<InteractionInputEngine>());
            container.Register(Component.For<IMouseFactory>().ImplementedBy<MouseDeviceFactory>());
            container.Register(Component.For<IMouseLowLevelInputProvider>().ImplementedBy<MouseLowLevelInputProvider>());
            container.Register(Component.For<IMouseButtonsStateProvider>().ImplementedBy<MouseButtonsStateProvider>());
        }

        /// <summary>
        /// Registers the services for talking with the companion experience app: first-time start,
        /// system events, shared app data, notifications, and the interaction settings IPC server
        /// with the wrappers it uses around user settings and their availability.
        /// </summary>
        private void RegisterExperienceAppIPCInstaller(IWindsorContainer container)
        {
            container.Register(Component.For<IExperienceApplicationFirstTimeStarter>().ImplementedBy<ExperienceApplicationFirstTimeStarter>());
            container.Register(Component.For<ISystemEvents>().ImplementedBy<WindowsSystemEvents>());
            // Only ExperienceAppData is explicitly singleton here; the others take Windsor's
            // default lifestyle, which is also singleton.
            container.Register(Component.For<IExperienceAppData>().ImplementedBy<ExperienceAppData>().LifestyleSingleton());
            container.Register(Component.For<INotificationLauncher>().ImplementedBy<NotificationLauncher>());
            container.Register(Component.For<ExperienceAppCommunication.InteractionSettings.IUserSettingsAvailabilityWrapper>().ImplementedBy<ExperienceAppCommunication.InteractionSettings.UserSettingsAvailabilityWrapper>());
            container.Register(Component.For<ExperienceAppCommunication.InteractionSettings.IUserSettingsWrapper>().ImplementedBy<ExperienceAppCommunication.InteractionSettings.UserSettingsWrapper>());
            container.Register(Component.For<IInteractionSettingsIpcServer>().ImplementedBy<ExperienceAppCommunication.InteractionSettings.InteractionSettingsIpcServer>());
        }

        /// <summary>
        /// Creates the low-level keyboard hook device on a new DispatcherWorkerThread named
        /// "Keyboard Input thread", with the shared keyboard state reader and aggregated
        /// acquisition profile from the container.
        /// </summary>
        private KeyboardHookDevice CreateKeyboardHookDevice(IWindsorContainer container)
        {
            return new KeyboardHookDevice(
                new DispatcherWorkerThread("Keyboard Input thread", null),
                container.Resolve<IKeyboardStateReader>(),
                container.Resolve<AggregatedAcquisitionProfile>());
        }
    }
}
