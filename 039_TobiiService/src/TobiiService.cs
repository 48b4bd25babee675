using System.Configuration;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;
using Tobii.Experience.Logging;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Service.EulaUtil;
using Tobii.Service.NotificationStarter;
using Tobii.Service.Plugin;
using Tobii.Service.Plugin.Interface;
using Tobii.Service.Session;
using Tobii.Service.TobiiHid;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.IO;
using Tobii.Tech.NETCommon.Registry;
using Tobii.Tech.NETCommon.Registry.Driver;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Service
{
    /// <summary>
    /// The Windows service "Tobii Service" (installed by ProjectInstaller). OnStart sets the
    /// session's software going through SoftwareManager, with the plug-ins of the plugins folder
    /// beside the service among its modules; the control manager's session, power, custom and
    /// shutdown notifications are handed on.
    /// </summary>
    public class TobiiService : ServiceBase
    {
        /// <summary>
        /// SERVICE_CONTROL_SHUTDOWN, the control that the ShutDown message carries.
        /// </summary>
        private const int ShutdownControl = 5;

        private readonly IRuntimeServiceSelectorHelper _runtimeServiceSelector;
        private readonly ServiceSystemEvents _systemEvents = new ServiceSystemEvents();
        private TobiiPluginManager _pluginManager;
        private SessionWatcher _sessionWatcher;
        private SoftwareManager _softwareManager;
        private ForcedDebugLoggingHelper _forcedDebugLoggingHelper;
        private TobiiHidSwitch _tobiiHidSwitch;

        public TobiiService() : this(new RuntimeServiceSelectorHelper())
        {
        }

        internal TobiiService(IRuntimeServiceSelectorHelper runtimeServiceSelector)
        {
            ServiceName = "Tobii Service";
            CanHandleSessionChangeEvent = true;
            CanHandlePowerEvent = true;
            CanShutdown = true;
            _runtimeServiceSelector = runtimeServiceSelector;
        }

        public static void Main()
        {
            LoggingService.Init(new Log4NetLoggerFactory());
            Tech.NETCommon.Logging.LoggingService.Init(new Tech.NETCommon.Logging.Log4NetLoggerFactory());
            HockeyApp.Init(ConfigurationManager.AppSettings["HockeyAppIdentifier"]);
            Run(new TobiiService());
        }

        protected override void OnStart(string[] args)
        {
            this.LogInfo("Starting Tobii Service");
            var timerFactory = new DefaultTimerFactory();
            var kernel32 = new Kernel32();
            var environment = new EnvironmentProxy();
            var perUserSettingsHelper = new PerUserSettingsHelper();
            var statistics = new StatisticsModuleHandler(new StatisticsHandler());

            var pluginFolder = Path.Combine(Path.GetDirectoryName(typeof(TobiiService).Assembly.Location), "plugins");
            _pluginManager = new TobiiPluginManager(new FolderExtensionsProvider(pluginFolder), statistics);
            _pluginManager.Init(ServiceHandle);

            var moduleHandlerFactory = new ModuleHandlerFactory(_pluginManager, statistics,
                new DriverAccountProvider(new RegistryHelper()), new DeviceUtils(), new ProcessRunnerFactory(),
                new ProcessUtils(), perUserSettingsHelper, new ServiceControlHelper(), _runtimeServiceSelector);
            var eulaHelperFactory = new EulaHelperFactory(new FileSystem(), new ServiceRegistry(), new ProcessHelperUtils(), environment);
            _sessionWatcher = new SessionWatcher(timerFactory, kernel32);
            _softwareManager = new SoftwareManager(new UserFolderHelper(), new FileWatcherFactory(timerFactory),
                new SystemConfigurationFactory(timerFactory), moduleHandlerFactory, eulaHelperFactory,
                perUserSettingsHelper, environment, timerFactory, _sessionWatcher, statistics,
                eulaHelper => new AppNotificationStarter(timerFactory, _systemEvents, eulaHelper, new Launcher(kernel32), new Settings()));
            _softwareManager.Start();

            _forcedDebugLoggingHelper = new ForcedDebugLoggingHelper(_systemEvents, kernel32);
            _forcedDebugLoggingHelper.Start();
            _tobiiHidSwitch = new TobiiHidSwitch(new RegistryMonitorFactory());
        }

        protected override void OnStop()
        {
            this.LogInfo("Stopping Tobii Service");
            _sessionWatcher.Dispose();
            _softwareManager.Stop();
            _softwareManager.Dispose();
            _forcedDebugLoggingHelper.Dispose();
            _tobiiHidSwitch.Dispose();
        }

        protected override void OnShutdown()
        {
            _pluginManager.BroadcastMessage(TobiiServiceMessage.CreateMessage(MessageType.ShutDown,
                new ScmControlMessageBody { Control = ShutdownControl }));
            OnStop();
        }

        protected override void OnCustomCommand(int command)
        {
            _pluginManager.BroadcastMessage(TobiiServiceMessage.CreateMessage(MessageType.ScmControlEvent,
                new ScmControlMessageBody { Control = command }));
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            // The two enums number the reasons alike.
            _systemEvents.NotifySessionChanged((SessionSwitchReason)changeDescription.Reason);
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            switch (powerStatus)
            {
                case PowerBroadcastStatus.Suspend:
                    _systemEvents.NotifyPowerModeChanged(PowerModes.Suspend);
                    break;
                case PowerBroadcastStatus.ResumeSuspend:
                    _systemEvents.NotifyPowerModeChanged(PowerModes.Resume);
                    _softwareManager.ResumeSuspend();
                    break;
            }
            return true;
        }
    }
}
