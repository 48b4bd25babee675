/*
 * Competing state provider that decides whether the tracker identified by param is a USB tracker
 * of the Hawk platform type attached to a plugged-in monitor. When it is, the provider supplies
 * that screen and the tracker's built-in display area as the screen plane. Evaluation runs in a
 * fixed order: integration type, then platform type, then the monitor found from the tracker URL,
 * then the matching screen in the tracking space. A failure on type or platform returns false with
 * no error, meaning the tracker is simply not handled here. A failure to pair tracker and screen
 * returns false with TrackerScreenPairingMissing, so callers can tell a mismatch apart from a
 * configuration problem.
 */
using System;
using System.ComponentModel.Composition;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Usb;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using System.Linq;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICompetingStateProvider))]
    public class ScreenPlaneForHawk : ScreenPlaneForTrackerBase
    {
        /// <summary>
        /// Fixed rank handed to the base constructor for every instance.
        /// </summary>
        private const int _rank = 2000;

        private readonly IMonitorInfoProvider _monitorInfoProvider;

        [ImportingConstructor]
        public ScreenPlaneForHawk(
            [Import] IStateComponentManager stateComponentManager,
            [Import] IStateManager stateManager,
            [Import] IMonitorInfoProvider monitorInfoProvider) :
            base(stateComponentManager, stateManager, _rank)
        {
            // Throws ArgumentNullException at construction when no monitor provider is given.
            _monitorInfoProvider = monitorInfoProvider ?? throw new ArgumentNullException(nameof(monitorInfoProvider));
            AddNeededPath("component.tracker.lowlevel.url");
            AddNeededPath("component.tracker.lowlevel.platformType");
            AddNeededPath("component.trackingSpace.allScreens", false);
        }

        protected override bool EvaluateForScreenPlane(
            string param,
            out ScreenInformationComponent suitableScreen,
            out Parallelogram3 screenPlaneParallelogram,
            out ScreenPlaneConfigurationError error)
        {
            // All outputs are cleared first, so every early false return leaves the screen and
            // plane null.
            suitableScreen = null;
            screenPlaneParallelogram = null;
            error = null;

            // Evaluate IntegrationType
            var integrationType =
                _stateComponentManager.GetStateValueOrDefault<EyeTrackerIntegrationType>(
                    $"{{{param}}}.component.tracker.lowlevel.integrationType");

            // The path is built as "{" + param + "}" followed by the suffix; for example, param
            // "abc" reads "{abc}.component.tracker.lowlevel.integrationType".
            if (integrationType != EyeTrackerIntegrationType.Usb)
            {
                return false;
            }

            // Evaluate PlatformType
            var platformType =
                _stateComponentManager.GetStateValueOrFallback<string>(
                    $"{{{param}}}.component.tracker.lowlevel.platformType", string.Empty);

            // A missing platform type falls back to an empty string and goes through the same
            // membership test.
            if (!UsbDeviceConstants.PlatformTypeHawkTracker.Contains(platformType))
            {
                return false;
            }

            // Evaluate ScreenPlane and Screen
            PhysicalMonitorInstanceId monitorId = null;
            // Any exception from reading the URL, constructing the Uri (for example from a null
            // string) or the monitor lookup is swallowed, and monitorId stays null.
            try
            {
                var trackerUrlStr =
                    _stateComponentManager.GetStateValueOrDefault<string>(
                        $"{{{param}}}.component.tracker.lowlevel.url");
                monitorId = _monitorInfoProvider.GetMonitorThatContainsTracker(new Uri(trackerUrlStr));
            }
            catch
            {
            }

            if (monitorId == null)
            {
                error = new ScreenPlaneConfigurationError(ConfigurationStatus.TrackerScreenPairingMissing);
                return false;
            }

            var allScreens = _stateComponentManager.GetStateValueOrDefault<object[]>("component.trackingSpace.allScreens").Cast<ScreenInformationComponent>();

            // SingleOrDefault throws InvalidOperationException if more than one plugged-in screen
            // matches the same instance id.
            suitableScreen = allScreens.SingleOrDefault(screen => monitorId.Equals(screen.ScreenInformation.InstanceId) && screen.ScreenInformation.IsPluggedIn);

            if (suitableScreen == null)
            {
                error = new ScreenPlaneConfigurationError(ConfigurationStatus.TrackerScreenPairingMissing);
                return false;
            }

            // The plane comes from the tracker's own builtInDisplayArea state, not from the
            // matched screen's data.
            screenPlaneParallelogram = _stateComponentManager.GetStateValueOrDefault<Parallelogram3>(
                $"{{{param}}}.component.tracker.lowlevel.builtInDisplayArea");

            return true;
        }
    }
}
