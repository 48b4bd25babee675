/*
 * Supplies a tracker's screen plane from the stored configuration, accepting a screen only when it
 * is plugged in and is the monitor the configuration provider names for that tracker's URL.
 * EvaluateForScreenPlane reads the tracker URL and the screen list from state, picks that screen
 * or reports which configuration step is missing, and on success remembers the URL under the
 * tracker parameter. GetScreenPlane later combines that URL with the chosen screen id to fetch the
 * stored display area. HandleChangedScreen flags the default tracker for re-evaluation when its
 * configured monitor no longer matches its current screen.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Linq;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    [Export(typeof(ICompetingStateProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ScreenPlaneFromConfiguredForTracker : ScreenPlaneForTrackerBase
    {
        /// <summary>
        /// Rank passed to the base constructor; it has no other use in this class.
        /// </summary>
        private const int _rank = 1000;
        private readonly IConfigurationProvider _configurationProvider;

        /// <summary>
        /// Tracker URL per tracker parameter, written only after a successful evaluation, so a
        /// tracker that never evaluated successfully has no entry here.
        /// </summary>
        private readonly ConcurrentDictionary<string, Uri> _trackerUris = new ConcurrentDictionary<string, Uri>();

        /// <summary>
        /// Default tracker and monitor from the last handled change, so a repeated event with the
        /// same pair does nothing.
        /// </summary>
        private Uri _lastChangedTrackerUri;
        private PhysicalMonitorInstanceId _lastChangedScreen;

        [ImportingConstructor]
        public ScreenPlaneFromConfiguredForTracker(
            [Import] IStateComponentManager stateComponentManager,
            [Import] IStateManager stateManager,
            [Import] IConfigurationProvider configurationProvider)
            : base(stateComponentManager, stateManager, _rank)
        {
            _configurationProvider = configurationProvider;

            AddNeededPath("component.tracker.lowlevel.url", true);
            AddNeededPath("component.trackingSpace.allScreens", false);

            _configurationProvider.PreConfigurationChanged += HandleChangedScreen;
        }

        private void HandleChangedScreen(object sender, EventArgs e)
        {
            if (!IsActive) return;

            var primaryActiveTrackerUri = _configurationProvider.GetDefaultEyeTrackerUri();
            PhysicalMonitorInstanceId monitorInstanceId = _configurationProvider.GetMonitorInstanceId(primaryActiveTrackerUri);
            // A default tracker with no configured monitor is ignored and leaves the remembered
            // pair unchanged.
            if (monitorInstanceId == null) return;

            if (primaryActiveTrackerUri.Equals(_lastChangedTrackerUri) && monitorInstanceId.Equals(_lastChangedScreen)) {
                return;
            }

            _lastChangedTrackerUri = primaryActiveTrackerUri;
            _lastChangedScreen = monitorInstanceId;

            // Finds the parameter key whose remembered URL is the default tracker's; keys must be
            // numeric strings because of the int.Parse below.
            string activeTrackerForDefaultTracker = _isActiveForPaths.Select(kvp => kvp.Key).FirstOrDefault(activeTracker =>
                                                                _trackerUris.ContainsKey(activeTracker) && _trackerUris[activeTracker].Equals(primaryActiveTrackerUri));

            // Stops when the default tracker has no key or already shows the configured monitor;
            // if the configuration moved it from monitor A to B while it still shows A, the flag
            // is set.
            if (activeTrackerForDefaultTracker == null || _primaryScreenInformationComponents[activeTrackerForDefaultTracker].ScreenInformation.InstanceId.Equals(monitorInstanceId)) {
                return;
            }
            _needReEvaluationForTracker[int.Parse(activeTrackerForDefaultTracker)] = true;
        }

        protected override bool EvaluateForScreenPlane(
            string param,
            out ScreenInformationComponent suitableScreen,
            out Parallelogram3 screenPlaneParallelogram,
            out ScreenPlaneConfigurationError error)
        {
            suitableScreen = null;
            screenPlaneParallelogram = null;
            error = null;

            // Parameter "3", for example, reads "{3}.component.tracker.lowlevel.url".
            var trackerUrl = new Uri(_stateComponentManager.GetStateValueOrDefault<string>("{" + param + "}.component.tracker.lowlevel.url"));

            // Keeps only plugged-in screens that the configuration marks as configured for this
            // tracker.
            var screens = _stateComponentManager.GetStateValueOrDefault<object[]>("component.trackingSpace.allScreens").Cast<ScreenInformationComponent>()
                .Where(screen => screen.ScreenInformation != null && screen.ScreenInformation.IsPluggedIn &&
                                 _configurationProvider.MonitorIsConfigured(trackerUrl, screen.ScreenInformation.InstanceId))
                .ToList();

            var configuredMonitorIdForTracker = _configurationProvider.GetMonitorInstanceId(trackerUrl);

            // No match gives null; SingleOrDefault throws if two listed screens share the
            // configured id.
            suitableScreen = screens.SingleOrDefault(screen => screen.ScreenInformation.InstanceId.Equals(configuredMonitorIdForTracker) && screen.ScreenInformation.IsPluggedIn);

            if (suitableScreen == null)
            {
                // Distinguishes a tracker with no monitor configured from one whose configured
                // monitor is not among the usable screens.
                error = configuredMonitorIdForTracker == null
                    ? new ScreenPlaneConfigurationError(ConfigurationStatus.NoMonitorConfiguredForTracker)
                    : new ScreenPlaneConfigurationError(ConfigurationStatus.TrackerConfiguredMonitorNotFound);
                return false;
            }
            
            // A later success overwrites the earlier URL for the same parameter.
            _trackerUris.AddOrUpdate(param, trackerUrl, (_, __) => trackerUrl);

            return true;
        }

        protected override Parallelogram3 GetScreenPlane(string param)
        {
            // Throws KeyNotFoundException if no evaluation for this parameter has succeeded.
            Uri trackerUrl = _trackerUris[param];
            int screenId = _screenIds[param];
            // The screen id from the base's map selects which screen's information path is read.
            var screen = _stateComponentManager
                .GetStateValueOrFallback<ScreenInformation>("{" + screenId + "}.component.trackingSpace.lowlevel.screenInformation", null);

            return _configurationProvider.GetStoredDisplayArea(trackerUrl, screen.InstanceId);
        }
    }
}
