using System;
using System.IO;
using Autofac;
using Tobii.Configuration.Calibration;
using Tobii.Configuration.Common.Calibration;
using Tobii.Configuration.Common.Calibration.PopCalibration;
using Tobii.Configuration.Common.Calibration.ViewModels;
using Tobii.Configuration.Common.DisplayUtils;
using Tobii.Configuration.Common.EyePositioning;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.Common.Presentation;
using Tobii.Configuration.Common.ResourceHandling;
using Tobii.Configuration.Common.Utils;
using Tobii.Configuration.ConfigurationFlows;
using Tobii.Configuration.CreateNewProfile.ViewModels;
using Tobii.Configuration.InteractionEngine;
using Tobii.Configuration.MonitorMapping;
using Tobii.Configuration.MonitorMapping.CameraSelection;
using Tobii.Configuration.MonitorMapping.MonitorMappingDevice;
using Tobii.Configuration.MonitorMapping.ViewModels;
using Tobii.Configuration.Storage;
using Tobii.Configuration.StreamEngine;
using Tobii.Experience.Logging;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Logging.Statistics;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;
using Tobii.Experience.Streaming.DeviceAdapter.OtherSensors;
using Tobii.Experience.Streaming.DeviceAdapter.Util;
using Tobii.EyeTracking.Integration.Framework.TestModule;
using Tobii.EyeX.Config;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.IO;
using Tobii.Tech.NETCommon.TrackingDevice;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using ConfigurationManager = Tobii.Configuration.Storage.ConfigurationManager;
using IEyeTrackingScreenProvider = Tobii.EyeX.Interaction.TemporaryCommon.IEyeTrackingScreenProvider;

namespace Tobii.Configuration
{
    /// <summary>
    /// The composition root: the stream engine connection, the configuration store, the displays,
    /// the flows with their view models, and the interaction engine link for the test hooks.
    /// </summary>
    public static class Bootstrapper
    {
        private const string StatisticsApplicationName = "configuration";
        private const int EngineConnectionTimeoutMs = 5000;

        public static IContainer CreateContainer(IInvoker invoker)
        {
            var builder = new ContainerBuilder();
            IContainer container = null;

            builder.RegisterInstance(invoker).As<IInvoker>();
            builder.RegisterType<DefaultTimerFactory>().As<ITimerFactory>().SingleInstance();
            builder.Register(c => CreateStatisticsRecorder()).As<IStatisticsRecorder>().SingleInstance();

            // The eye tracker, through the stream engine; the licence key is the program's own.
            builder.RegisterType<ConfigurationLicenseKeyProvider>().As<ILicenseKeyProvider, Experience.Streaming.Definitions.ILicenseProvider>().SingleInstance();
            // The last connected eye tracker is chosen again, and kept in the user's system configuration.
            builder.Register(c => new LastConnectedDeviceManager(c.Resolve<ITimerFactory>().TimeProvider)).As<ILastConnectedDeviceManager>().SingleInstance();
            builder.Register(c => new SystemConfigurationHelper(SystemConfigurationPath, new FileSystem(), new ThreadSleeper(c.Resolve<ITimerFactory>())))
                .As<ISystemConfigurationHelper>().SingleInstance();
            builder.RegisterType<PersistentStorageHandler>().AsSelf().SingleInstance();
            builder.Register(c =>
                {
                    c.Resolve<PersistentStorageHandler>();
                    return new StreamEngineApi(c.Resolve<Experience.Streaming.Definitions.ILicenseProvider>(), c.Resolve<ITimerFactory>(),
                        new UserNameProvider(), new StreamEngineWrapperFactory(new ThreadCallerFactory()), true,
                        new TobiiDefaultDeviceSelectionFactory(c.Resolve<ILastConnectedDeviceManager>()));
                })
                .As<IDevicesAndStreams>().SingleInstance();
            builder.Register(c => c.Resolve<IDevicesAndStreams>().Devices).As<IDevices>().ExternallyOwned();
            builder.Register(c => c.Resolve<IDevicesAndStreams>().DeviceStreams).As<Experience.Streaming.Domain.Streams.Device.IDeviceStreams>().ExternallyOwned();
            builder.RegisterType<NullLowPowerSensor>().As<Experience.Streaming.Domain.Streams.Device.ILowPowerSensorStreams>().SingleInstance();
            builder.RegisterType<TemporaryDeviceAccessor>().As<ITemporaryDeviceAccessor>().SingleInstance();
            // The tracking device library's stream and command interface managers.
            builder.RegisterAssemblyTypes(typeof(IStreamManager).Assembly)
                .Where(t => t.Name == "StreamManager" || t.Name == "CommandInterfaceManager")
                .AsImplementedInterfaces().SingleInstance();

            // The configuration store.
            builder.RegisterType<ConfigurationProvider>().AsSelf().SingleInstance();
            builder.RegisterType<ConfigurationManager>().As<Tech.NETCommon.TrackingDevice.Config.IConfigurationManager>().SingleInstance();

            // The displays.
            builder.RegisterType<EdidDataInfoReader>().As<IEdidDataInfoReader>().SingleInstance();
            builder.Register(c => new DisplayUtils(new Tech.NETCommon.Interop.User32(), new Tech.NETCommon.Interop.Ccd(), c.Resolve<IEdidDataInfoReader>()))
                .As<IDisplayUtils>().SingleInstance();
            builder.RegisterType<NativeMethods>().As<IDisplayUtilsNativeMethods>().SingleInstance();
            builder.RegisterType<VirtualScreen>().As<IVirtualScreen>().SingleInstance();
            builder.RegisterType<ScreenManager>().As<IScreenManager>().SingleInstance();
            builder.RegisterType<EyeTrackingScreenProvider>().As<IEyeTrackingScreenProvider>().SingleInstance();

            // Presentation.
            builder.RegisterType<CultureHelper>().As<ICultureHelper>().SingleInstance();
            builder.RegisterType<WindowPresenter>().As<IWindowPresenter>().SingleInstance();
            builder.RegisterType<ResourceDictionaryMgr>().As<IResourceDictionaryMgr>().SingleInstance();

            // The flows.
            builder.Register(c => new ConfigurationFlowFactory(container)).As<IConfigurationFlowFactory>().SingleInstance();
            builder.RegisterType<MainModel>().AsSelf().SingleInstance();
            builder.RegisterType<DeviceStateProvider>().As<IDeviceStateProvider>().SingleInstance();
            builder.RegisterType<FlowConfigurationResolver>().As<IFlowConfigurationResolver>().SingleInstance();
            builder.RegisterType<CalibrationDataStorage>().As<ICalibrationDataStorage>().SingleInstance();
            builder.RegisterType<CalibrationFlow>().AsSelf();
            builder.RegisterType<CreateNewProfileFlow>().AsSelf();
            builder.RegisterType<EyePositioningFlow>().AsSelf();
            builder.RegisterType<SetupDisplayFlow>().AsSelf();
            builder.RegisterType<ResolveConfigurationFlow>().AsSelf();

            // Calibration and eye positioning; the calibration process is shared with the test hooks.
            builder.RegisterType<CalibrationViewModel>().AsSelf();
            builder.RegisterType<EyesPositioningViewModel>().AsSelf();
            builder.RegisterType<CalibrationProcessViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<CalibrationProcessFailedResultViewModel>().AsSelf();
            builder.RegisterType<CalibrationAssessor>().AsSelf();
            builder.RegisterType<EyesPositioningParametersCalculator>().As<IEyesPositioningParametersCalculator>();
            builder.RegisterType<NewProfileViewModel>().AsSelf();

            // Display setup.
            builder.RegisterType<MonitorMappingModel>().As<IMappingModel>();
            builder.RegisterType<MonitorMappingViewModel>().AsSelf();
            builder.RegisterType<ScreenPlaneSetupViewModel>().AsSelf();
            builder.RegisterType<TrackboxVisualizationViewModel>().AsSelf();
            builder.RegisterType<CameraSelectViewModel>().AsSelf();
            builder.RegisterType<DuplicatedMonitorSelectViewModel>().AsSelf();
            builder.RegisterType<CameraSelectionManager>().As<ICameraSelectionManager>().SingleInstance();
            builder.RegisterType<MonitorMappingDeviceFactory>().As<IMonitorMappingDeviceFactory>();
            builder.RegisterType<EyeTrackerDataLoader>().As<IEyeTrackerDataLoader>();
            builder.RegisterType<EyeTrackerStaticSpecificationsProvider>().As<IEyeTrackerSpecificationsProvider>().SingleInstance();
            builder.RegisterType<DisplaySetupStorage>().As<IDisplaySetupStorage>();
            builder.RegisterType<MovingLinesScreenPlaneSetupFactory>().As<IMovingLinesScreenPlaneSetupFactory>();

            // The interaction engine, which the UI automation test hooks talk through.
            builder.Register(c => CreateEngineContext()).As<Interaction.Model.IContext>().SingleInstance();
            builder.Register(c => new InteractionEngineConnector(c.Resolve<Interaction.Model.IContext>(), EngineConnectionTimeoutMs)).AsSelf().SingleInstance();
            builder.RegisterType<CommandMessenger>().As<ICommandMessenger>().SingleInstance();

            container = builder.Build();
            return container;
        }

        private static string SystemConfigurationPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            TobiiFolderNameHelper.TobiiFolder, TobiiFileNameHelper.SystemConfigurationFileName);

        private static IStatisticsRecorder CreateStatisticsRecorder()
        {
            var statisticsRecorder = new StatisticsRecorder(new UsageStatisticsFactory(new AssemblyVersionProvider()));
            var statisticsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tobii", "Statistics");
            statisticsRecorder.Init(StatisticsApplicationName, null, statisticsPath);
            return statisticsRecorder;
        }

        private static Interaction.Model.IContext CreateEngineContext()
        {
            EyeX.Client.Environment.Initialize();
            return new EyeX.Client.Context(false);
        }
    }
}
