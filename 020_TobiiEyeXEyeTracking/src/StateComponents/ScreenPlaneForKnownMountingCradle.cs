/*
 * Exports the external offset and angle of the screen plane template that matches the internal
 * screen's mounting cradle into two configuration.tracker.mounting paths, held by an in-memory
 * store this component registers. Each evaluation reads the tracker's isXConfigWritable flag and
 * the global mountingCradle name. It then queries configuration.screenPlanes for a template with
 * that cradle and writes or clears the two paths. EvaluateForScreenPlane returns false on every
 * path, so the mounting values are its only output.
 */
using System.ComponentModel.Composition;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    /// <summary>
    ///     <para>
    ///         Looks up the screen plane template configured for the known mounting cradle of the internal screen and
    ///         exports its external offset and angle to state storage.
    ///     </para>
    ///     <para>
    ///         Never provides a screen plane itself.
    ///     </para>
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ICompetingStateProvider))]
    public class ScreenPlaneForKnownMountingCradle : ScreenPlaneForTrackerBase
    {
        public const string TrackerMountingExternalOffsetPath = "configuration.tracker.mounting.externalOffset";

        public const string TrackerMountingAnglePath = "configuration.tracker.mounting.angle";


        /// <summary>
        /// Used by the importing constructor; derived classes can pass another rank through the
        /// protected constructor.
        /// </summary>
        private const int DefaultRank = 1001;
        private SimpleInMemoryStateStore _store;

        [ImportingConstructor]
        public ScreenPlaneForKnownMountingCradle([Import] IStateComponentManager stateComponentManager,
            [Import] IStateManager stateManager)
            : this(stateComponentManager, stateManager, DefaultRank)
        {
        }

        protected ScreenPlaneForKnownMountingCradle(IStateComponentManager stateComponentManager,
            IStateManager stateManager, int rank)
            : base(stateComponentManager, stateManager, rank)
        {
            AddNeededPath(PropertyPath.Parse("component.tracker.lowlevel.isXConfigWritable"), true);

            // The store holds the two mounting paths and is registered with the state manager as
            // both provider and observer.
            _store = new SimpleInMemoryStateStore(stateManager, false);
            _store.AddPath(PropertyPath.Parse(TrackerMountingExternalOffsetPath));
            _store.AddPath(PropertyPath.Parse(TrackerMountingAnglePath));
            stateManager.AddProvider(_store);
            stateManager.AddObserver(_store);

            // Both paths start empty, so readers see no values until an evaluation finds a
            // matching template.
            _stateManager.SetState(StateBag.CreateEmpty(PropertyPath.Parse(TrackerMountingExternalOffsetPath)));
            _stateManager.SetState(StateBag.CreateEmpty(PropertyPath.Parse(TrackerMountingAnglePath)));
        }

        protected override bool EvaluateForScreenPlane(string param, out ScreenInformationComponent suitableScreen,
            out Parallelogram3 screenPlaneParallelogram, out ScreenPlaneConfigurationError error)
        {
            suitableScreen = null;
            screenPlaneParallelogram = null;
            error = null;

            // Missing values fall back to false and an empty name, and either one leads to the
            // early exit below.
            var xConfigWritable = _stateComponentManager.GetStateValueOrFallback(
                PropertyPath.Parse("{" + param + "}.component.tracker.lowlevel.isXConfigWritable"), false);

            var mountingCradle = _stateManager.GetStateValueOrFallback(
                PropertyPath.Parse("global.trackingSpaces.internalScreen.mountingCradle"), string.Empty);

            // Clears both paths so values from an earlier cradle or tracker do not linger; no
            // error is reported for this case.
            if (!xConfigWritable || mountingCradle == string.Empty)
            {
                _stateManager.SetState(StateBag.CreateEmpty(PropertyPath.Parse(TrackerMountingExternalOffsetPath)));
                _stateManager.SetState(StateBag.CreateEmpty(PropertyPath.Parse(TrackerMountingAnglePath)));
                return false;
            }

            // Example: cradle "C1" gives screenDependent__MountingCradle == "C1" &&
            // screenPlane__IsTemplate == "true"; the replacement also changes any dot inside the
            // cradle name, so "A.B" becomes "A__B".
            var trackerFilterExpression = "screenDependent.MountingCradle == \"" + mountingCradle +
                                          "\" && screenPlane.IsTemplate == \"true\"";
            trackerFilterExpression = trackerFilterExpression.Replace(".", "__");

            var configuration =
                _stateManager.GetStateValueOrFallback(
                    PropertyPath.Parse("configuration.screenPlanes.Q(" + trackerFilterExpression + ")"),
                    (ScreenPlaneConfiguration) null);

            if (configuration == null)
            {
                // Only the missing-template case reports an error, MatchingTrackerModelNotFound,
                // along with clearing both paths.
                error = new ScreenPlaneConfigurationError(ConfigurationStatus.MatchingTrackerModelNotFound);
                _stateManager.SetState(StateBag.CreateEmpty(PropertyPath.Parse(TrackerMountingExternalOffsetPath)));
                _stateManager.SetState(StateBag.CreateEmpty(PropertyPath.Parse(TrackerMountingAnglePath)));
                return false;
            }

            this.LogInfo("Updating exported external offset and angle for cradle " + mountingCradle);
            IPropertyBag externalOffset;
            // Each value is exported or cleared on its own, so a template with an angle but no
            // offset publishes only the angle.
            if (configuration.ScreenPlane.TryGetValue("ExternalOffsetMm", out externalOffset))
            {
                _stateManager.SetState(StateBag.CreateForValue(PropertyPath.Parse(TrackerMountingExternalOffsetPath),
                    externalOffset));
            }
            else
            {
                _stateManager.SetState(StateBag.CreateEmpty(PropertyPath.Parse(TrackerMountingExternalOffsetPath)));
            }
            double angle;
            if (configuration.ScreenPlane.TryGetValue("AngleDegrees", out angle))
            {
                _stateManager.SetState(StateBag.CreateForValue(PropertyPath.Parse(TrackerMountingAnglePath), angle));
            } else
            {
                _stateManager.SetState(StateBag.CreateEmpty(PropertyPath.Parse(TrackerMountingAnglePath)));
            }

            return false;
        }
    }
}
