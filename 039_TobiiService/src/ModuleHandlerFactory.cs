/*
 * Assembles the ordered list of module handlers the service drives: statistics, the engine and
 * interaction processes, three experience apps and plugins, then one handler per selected runtime
 * service and finally the device driver handler. Building the list can block while waiting for
 * runtime services to appear. Process paths and the interaction start check are passed as
 * delegates, so Create itself never evaluates them.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Service.Plugin;
using Tobii.Tech.NETCommon.Processes;
using Tobii.Tech.NETCommon.Registry;
using Tobii.Tech.NETCommon.Registry.Driver;

namespace Tobii.Service
{
    /// <summary>
    /// Build all known module handlers
    /// </summary>
    internal sealed class ModuleHandlerFactory : IModuleHandlerFactory
    {
        private readonly IDriverAccountProvider _driverAccountProvider;
        private readonly PluginsModuleHandler _pluginProcessHandler;
        private readonly IModuleHandler _statisticsModuleHandler;
        private readonly IProcessRunnerFactory _processRunnerFactory;
        private readonly IProcessUtils _processUtils;
        private readonly IDeviceUtils _deviceUtils;
        private readonly IPerUserSettingsHelper _perUserSettingsHelper;
        private readonly IServiceControlHelper _serviceControlHelper;
        private readonly IRuntimeServiceSelectorHelper _runtimeServiceSelectorHelper;

        public ModuleHandlerFactory(
            ITobiiPluginManager pluginManager,
            IModuleHandler statisticsModuleHandler,
            IDriverAccountProvider driverAccountProvider,
            IDeviceUtils deviceUtils,
            IProcessRunnerFactory processRunnerFactory,
            IProcessUtils processUtils,
            IPerUserSettingsHelper perUserSettingsHelper,
            IServiceControlHelper serviceControlHelper,
            IRuntimeServiceSelectorHelper runtimeServiceSelectorHelper)
        {
            _driverAccountProvider = driverAccountProvider;
            // Built here from the plugin manager rather than injected, unlike the statistics
            // handler.
            _pluginProcessHandler = new PluginsModuleHandler(pluginManager);
            _statisticsModuleHandler = statisticsModuleHandler;
            _deviceUtils = deviceUtils;
            _processRunnerFactory = processRunnerFactory;
            _processUtils = processUtils;
            _perUserSettingsHelper = perUserSettingsHelper;
            _serviceControlHelper = serviceControlHelper;
            _runtimeServiceSelectorHelper = runtimeServiceSelectorHelper;
        }

        /// <summary>
        /// Builds a new handler list on each call; the statistics and plugin handler instances are
        /// shared across calls.
        /// </summary>
        public List<IModuleHandler> Create()
        {
            // This order is the order of the list handed to callers; runtime service handlers and
            // the driver handler are appended after it.
            var handlers = new List<IModuleHandler>
            {
                _statisticsModuleHandler,
                new EngineModuleHandler(_processRunnerFactory,
                    new ProcessRunnerArgs("EyeX Engine", "Tobii.EyeX.Engine", GetEnginePath)
                    {
                        UiAccess = true,
                        PollInterval = 500
                    }, _perUserSettingsHelper),
                new ModuleHandler(_processRunnerFactory,
                    new ProcessRunnerArgs("EyeX Interaction", "Tobii.EyeX.Interaction", GetInteractionPath)
                    {
                        PollInterval = 500,
                        StartPredicate = IsEyeXInteractionEnabledFor,
                        HighIntegrity = true,
                        UiAccess = true
                    }),
                new ExperienceAppModuleHandler("Tobii.EyeTracking.Portal.WPF", _processUtils),
                new ExperienceAppModuleHandler("Tobii.EyeTracking.Portal.Troubleshooter", _processUtils),
                new ExperienceAppModuleHandler("Tobii.Configuration", _processUtils),
                _pluginProcessHandler
            };

            var selectedRuntimeServices = _runtimeServiceSelectorHelper.Select();

            //Sometimes the RuntimeServices are not yet registered when we get here
            //Give it up to 30 seconds
            for (var waitfor = 0; selectedRuntimeServices.Count == 0 && waitfor <= 30; waitfor++)
            {
                // waitfor runs from 0 through 30, so at most 31 one-second sleeps and 31 extra
                // Select calls block the calling thread before the loop gives up.
                this.LogDebug("No platform runtime services found, retrying.");
                Thread.Sleep(1000);
                selectedRuntimeServices = _runtimeServiceSelectorHelper.Select();
            }

            if (selectedRuntimeServices.Count == 0)
            {
                // An empty result is only logged; the list is still returned, just without service
                // handlers.
                this.LogDebug("No platform runtime services found.");
            }

            foreach (var serviceName in selectedRuntimeServices)
            {
                this.LogInfo("Monitoring platform runtime service: " + serviceName);
                // The second argument is true unless the driver account provider reports the eye
                // tracker as installed only; it is queried again for every service.
                handlers.Add(new ServiceModuleHandler(serviceName,
                    !_driverAccountProvider.IsInstalledOnly(DeviceType.EyeTracker), _serviceControlHelper));
            }

            // The id is upper case, which suits DriverHandler's upper-cased name filter.
            handlers.Add(new DriverHandler(_deviceUtils, @"ROOT\TOBIIVCAM"));
            return handlers;
        }

        private static string GetEnginePath()
        {
            return GetFullPathFor("Tobii.EyeX.Engine.exe");
        }

        private static string GetInteractionPath()
        {
            return GetFullPathFor("Tobii.EyeX.Interaction.exe");
        }

        private static string GetFullPathFor(string processFileName)
        {
            // A null directory yields a null path instead of a combined one; otherwise directory
            // dir and Tobii.EyeX.Engine.exe give dir\Tobii.EyeX.Engine.exe.
            var appPath = AppPathHelper.GetAppPath(processFileName);
            if (appPath == null) return null;

            return Path.Combine(appPath, processFileName);
        }

        private static bool IsEyeXInteractionEnabledFor(uint activeSessionId)
        {
            // The session id is not used; every session reads the same registry location.
            var enabledKey = Registry.GetValue(TemporaryCommon.EyeXInteractionConstants.CommonSettingsRoot,
                "InteractionEnabled", null) as string;
            // A missing key, a missing value or a non-string value all give null and count as
            // enabled; otherwise only "true" in any letter case enables, so "1" disables.
            return enabledKey == null || enabledKey.ToLower() == "true";
        }
    }
}
