/*
 * Base for state components that publish the primary screen plane and screen id for each tracker.
 * The param string is the tracker id and is parsed as an int for the re-evaluation map, so a
 * non-numeric param throws. EvaluateEligibility asks the subclass's EvaluateForScreenPlane for a
 * screen and a plane and caches both. Activate then needs the cached screen id to create or
 * retarget a PrimaryScreenInformationComponent. A screen unplug or SetNeedsReEvaluation flags the
 * tracker; NeedsReEvaluation reports the flag, and it makes the next EvaluateEligibility run the
 * full check again.
 */
using Tobii.Tech.NETCommon.Mathematics;
using System.Collections.Concurrent;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;
using System.Collections.Generic;

namespace Tobii.EyeX.EyeTracking.StateComponents {
    public abstract partial class ScreenPlaneForTrackerBase : ValueStateComponentBase {
        private static readonly PropertyPath _trackedScreenId = "component.tracker.trackingSpaces.primary.id";
        internal static readonly PropertyPath ScreenPlanePath = "component.tracker.trackingSpaces.primary.screenPlane";
        protected readonly IStateComponentManager _stateComponentManager;
        protected readonly IStateManager _stateManager;
        /// <summary>
        /// _screenPlanes and _screenIds are keyed by the param string, filled by
        /// EvaluateEligibility and cleared by DeActivate.
        /// </summary>
        protected readonly ConcurrentDictionary<string, Parallelogram3> _screenPlanes;
        protected readonly ConcurrentDictionary<string, int> _screenIds;
        protected readonly ConcurrentDictionary<string, PrimaryScreenInformationComponent> _primaryScreenInformationComponents;
        /// <summary>
        /// Keyed by the parsed tracker id, not by the param string; an entry holding true marks
        /// that tracker for re-evaluation.
        /// </summary>
        protected readonly ConcurrentDictionary<int, bool> _needReEvaluationForTracker;

        /// <summary>
        /// Subclasses publish per-param values through these getters.
        /// </summary>
        protected ValueGetter<Parallelogram3> _screenPlaneGetter;
        protected ValueGetter<int> _screenIdGetter;

        /// <summary>
        /// Returns false, optionally with an error, when the tracker does not qualify; on true, the
        /// caller caches the screen's Id and the plane.
        /// </summary>
        protected abstract bool EvaluateForScreenPlane(string param, out ScreenInformationComponent internalScreen, out Parallelogram3 screenPlaneParallelogram, out ScreenPlaneConfigurationError error);

        public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError) {
            evaluationError = null;
            // While the tracker is active and not flagged, the subclass check is skipped and the
            // cached screen and plane are kept.
            if (_isActiveForPaths.ContainsKey(param) && !_needReEvaluationForTracker.ContainsKey(int.Parse(param))) {
                return true;
            }

            if (!EvaluateForScreenPlane(param, out ScreenInformationComponent suitableScreen, out Parallelogram3 screenPlaneParallelogram, out ScreenPlaneConfigurationError error)) {
                evaluationError = error;
                return false;
            }

            _screenIds.AddOrUpdate(param, suitableScreen.Id, (_, __) => suitableScreen.Id);
            _screenPlanes.AddOrUpdate(param, screenPlaneParallelogram, (_, __) => screenPlaneParallelogram);
            // The flag is cleared only after the new values are cached.
            _needReEvaluationForTracker.TryRemove(int.Parse(param), out bool _);
            return true;
        }

        /// <summary>
        /// Returns the default when param has no cached plane.
        /// </summary>
        protected virtual Parallelogram3 GetScreenPlane(string param) {
            return _screenPlanes.GetValueOrDefault(param);
        }

        public override bool Activate(string param) {
            if (!base.Activate(param)) {
                return false;
            }

            int trackerId = int.Parse(param);
            // The indexer throws if EvaluateEligibility has not cached a screen id for param, so
            // eligibility must succeed before Activate.
            int screenId = _screenIds[param];

            // The component is created and registered only once per param. A later Activate
            // retargets it to the new screen id and listens to it again.
            _primaryScreenInformationComponents.AddOrUpdate(param, _primaryScreenInformationComponents => {
                PrimaryScreenInformationComponent primaryScreenInformationComponent = new PrimaryScreenInformationComponent(screenId, trackerId, _stateComponentManager, _stateManager);
                _stateComponentManager.RegisterProviderComponent(primaryScreenInformationComponent);
                primaryScreenInformationComponent.ScreenUnplugged += HandleScreenUnplugged;
                return primaryScreenInformationComponent;
            }, (_, primaryScreenInformationComponent) => {
                primaryScreenInformationComponent.UpdateScreenId(screenId);
                primaryScreenInformationComponent.ScreenUnplugged += HandleScreenUnplugged;
                return primaryScreenInformationComponent;
            });
            return true;
        }

        public override bool DeActivate(string param) {
            if (!base.DeActivate(param)) {
                return false;
            }

            _screenPlanes.Remove(param);
            _screenIds.Remove(param);
            // The component stays registered for the next Activate; its unplug handler is detached
            // so it cannot flag the inactive tracker.
            if (_primaryScreenInformationComponents.TryGetValue(param, out var _primaryScreenInformationComponent)) {
                _primaryScreenInformationComponent.ScreenUnplugged -= HandleScreenUnplugged;
            }
            _needReEvaluationForTracker.TryRemove(int.Parse(param), out bool _);
            return true;
        }

        public override bool NeedsReEvaluation(string param) {
            // True only when the tracker has an entry and that entry holds true.
            return _needReEvaluationForTracker.TryGetValue(int.Parse(param), out bool needsReEval) && needsReEval;
        }

        protected void SetNeedsReEvaluation(string param) {
            _needReEvaluationForTracker.AddOrUpdate(int.Parse(param), true, (_, __) => true);
        }

        /// <summary>
        /// The event supplies the tracker id directly, so no parsing is needed; screenId is not
        /// used.
        /// </summary>
        private void HandleScreenUnplugged(int trackerId, int screenId) {
            _needReEvaluationForTracker.AddOrUpdate(trackerId, true, (_, __) => true);
        }
    }
}
