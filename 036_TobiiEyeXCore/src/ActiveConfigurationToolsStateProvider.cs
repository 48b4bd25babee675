/*
 * Keeps the list of configuration tools that are running and publishes it to the state manager
 * under one property path. The launcher's launch and exit events feed the list. Each event's
 * application id is mapped to a ConfigurationTool. Ids the switch does not list, and any tool
 * equal to the default value, are ignored. Adds and removes run under one lock, and a fresh copy
 * of the list is pushed through SetState only when the list actually changes. GetState answers
 * queries for the same path with a copy taken under the same lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tobii.EyeX.ConfigLauncher;
using Tobii.EyeX.Framework.States;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core
{
    /// <summary>
    /// State provider, providing data for the states module for the active configuration tool states.
    /// </summary>
    public class ActiveConfigurationToolsStateProvider : IActiveConfigurationToolsStateProvider
    {
        /// <summary>
        /// Tools that are running now, with no duplicates; read and written only under _lockObject.
        /// </summary>
        private readonly IList<ConfigurationTool> _activeConfigurationTools;
        private readonly IConfigApplicationLauncher _configApplicationLauncher;
        private readonly IStateManager _stateManager;
        /// <summary>
        /// The only path this provider answers in GetState and lists in ProvidesPaths.
        /// </summary>
        private static readonly PropertyPath Path = new PropertyPath("status.configurationtool.active");
        private readonly ConcurrentBag<PropertyPath> _providesPaths = new ConcurrentBag<PropertyPath> {Path};

        private readonly object _lockObject = new object();

        /// <summary>
        /// Constructs the configuration tools state provider.
        /// </summary>
        /// <param name="configApplicationLauncher">The launcher of the configuration tools.</param>
        /// <param name="stateManager">The state manager.</param>
        public ActiveConfigurationToolsStateProvider(IConfigApplicationLauncher configApplicationLauncher, IStateManager stateManager)
        {
            _configApplicationLauncher = configApplicationLauncher;
            _stateManager = stateManager;
            _configApplicationLauncher.ApplicationLaunched += ConfigApplicationLauncherOnApplicationLaunched;
            _configApplicationLauncher.ApplicationExit += ConfigApplicationLauncherOnApplicationExit;
            _activeConfigurationTools = new List<ConfigurationTool>();
        }

        private void ConfigApplicationLauncherOnApplicationLaunched(object sender, ConfigApplicationLaunchedEventArgs applicationLaunchedEventArgs)
        {
            var configurationTool = ConvertToConfigTool(applicationLaunchedEventArgs.ApplicationId);
            // The default value marks an id the switch does not map, so such a launch is ignored.
            if (configurationTool == default(ConfigurationTool))
            {
                return;
            }
            AddConfigurationTool(configurationTool);
        }

        private void AddConfigurationTool(ConfigurationTool configurationTool)
        {
            lock (_lockObject)
            {
                // The Contains check keeps the list free of duplicates: a second launch of a
                // running tool neither adds an entry nor publishes a repeated state.
                if (!_activeConfigurationTools.Contains(configurationTool))
                {
                    _activeConfigurationTools.Add(configurationTool);
                    // A new list is handed to the state manager, so later adds or removes here do
                    // not change the state it already holds.
                    _stateManager.SetState(StateBag.CreateForValue(Path, new List<ConfigurationTool>(_activeConfigurationTools)));
                }
            }
        }


        private void ConfigApplicationLauncherOnApplicationExit(object sender, ConfigApplicationExitEventArgs applicationExitEventArgs)
        {
            var configurationTool = ConvertToConfigTool(applicationExitEventArgs.ApplicationId);
            if (configurationTool == default(ConfigurationTool))
            {
                return;
            }
            RemoveConfigurationTool(configurationTool);
        }

        private void RemoveConfigurationTool(ConfigurationTool configurationTool)
        {
            lock (_lockObject)
            {
                // An exit for a tool not in the list, such as one whose launch was ignored or
                // already removed, changes nothing and publishes nothing.
                if (_activeConfigurationTools.Contains(configurationTool))
                {
                    _activeConfigurationTools.Remove(configurationTool);
                    // As in AddConfigurationTool, a copy is published, so the published state is
                    // not altered by later changes.
                    _stateManager.SetState(StateBag.CreateForValue(Path, new List<ConfigurationTool>(_activeConfigurationTools)));
                }
            }
        }

        /// <inheritdoc />
        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            // Only the single provided path is answered; any other path gets an already completed
            // task whose result is null.
            if (pathToState.Equals(Path))
            {
                // Copies the list under the lock, so the result is not changed by a later launch or
                // exit.
                lock (_lockObject)
                {
                    return Task.FromResult((IStateBag)StateBag.CreateForValue(pathToState, new List<ConfigurationTool>(_activeConfigurationTools)));
                }
            }
            return Task.FromResult((IStateBag)null);
        }

        /// <inheritdoc />
        public IEnumerable<PropertyPath> ProvidesPaths { get { return _providesPaths; } }


        /// <summary>
        /// Maps each known launcher id to its tool, with some names differing (for example
        /// LightingCondition to LightingController and EyeTrackingDeviceStatus to DeviceStatus);
        /// every other id yields the default value, which the event handlers treat as no tool.
        /// </summary>
        private ConfigurationTool ConvertToConfigTool(ConfigApplicationId configApplicationId)
        {
            switch (configApplicationId)
            {
                case ConfigApplicationId.Calibration:
                    return ConfigurationTool.Calibration;
                case ConfigApplicationId.LightingCondition:
                    return ConfigurationTool.LightingController;
                case ConfigApplicationId.EyeTrackingDeviceStatus:
                    return ConfigurationTool.DeviceStatus;
                case ConfigApplicationId.EyeTracking:
                    return ConfigurationTool.EyeTracking;
                case ConfigApplicationId.EyeTrackingOverlay:
                    return ConfigurationTool.EyeTrackingOverlay;
                case ConfigApplicationId.Gaze:
                    return ConfigurationTool.Gaze;
                case ConfigApplicationId.Snap:
                    return ConfigurationTool.Snap;
                case ConfigApplicationId.UserPresenceConfiguration:
                    return ConfigurationTool.UserPresence;
                default:
                    return default(ConfigurationTool);
            }
        }
    }
}
