/*
 * Supplies a firmware upgrade handler at component.tracker.fwUpgradeHandler for any tracker, since
 * EvaluateEligibility always returns true, with rank 1000 against 2000 for
 * ControllableFirmwareUpgradeComponent. Its handler performs no upgrade. Activate seeds the
 * handler's status from the tracker's isPluggedIn value and subscribes so later changes keep it
 * current. DeActivate disposes that subscription and removes the entry.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Framework.States.Helpers;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICompetingStateProvider))]
    public class FallbackFirmwareUpgradeComponent : ValueStateComponentBase
    {
        /// <summary>
        /// Per-tracker handler paired with the single isPluggedIn subscription that updates it.
        /// </summary>
        private readonly ConcurrentDictionary<string, Tuple<FallbackFirmwareUpgradeHandler, IDisposable>> _handlers = new ConcurrentDictionary<string, Tuple<FallbackFirmwareUpgradeHandler, IDisposable>>();

        private readonly IStateComponentManager _stateComponentManager;
        private readonly IStateManager _stateManager;

        [ImportingConstructor]
        public FallbackFirmwareUpgradeComponent(
            [Import] IStateComponentManager stateComponentManager,
            [Import] IStateManager stateManager)
        {
            _stateComponentManager = stateComponentManager;
            _stateManager = stateManager;

            AddNeededPath(PropertyPath.Parse("component.tracker.physical.isPluggedIn"), true);

            AddValueByGetter<FallbackFirmwareUpgradeHandler>(PropertyPath.Parse("component.tracker.fwUpgradeHandler"), trackerId =>
            {
                Tuple<FallbackFirmwareUpgradeHandler, IDisposable> handler = null;
                _handlers.TryGetValue(trackerId, out handler);
                // Null when the tracker has no active entry.
                return handler == null ? null : handler.Item1;
            }, null);
            Rank = 1000;
        }

        public override bool Activate(string trackerId)
        {
            // Already active: returns false and keeps the existing handler and subscription.
            if (_handlers.ContainsKey(trackerId))
            {
                return false;
            }
            var isPluggedInTokenPath = PropertyPath.Parse("{" + trackerId + "}.component.tracker.physical.isPluggedIn");
            var isPluggedIn = _stateComponentManager.GetStateValue<bool>(isPluggedInTokenPath);
            // Example: isPluggedIn true gives Available and false gives Unavailable; the
            // subscription applies the same mapping on every change.
            var handler = new FallbackFirmwareUpgradeHandler { FwStatus = isPluggedIn ? AvailabilityStatus.Available : AvailabilityStatus.Unavailable };
            var isPluggedInChanged = _stateManager.CreateSimpleStateChangedObservable<bool>(isPluggedInTokenPath)
                .Subscribe(pluggedIn => handler.FwStatus = pluggedIn ? AvailabilityStatus.Available : AvailabilityStatus.Unavailable);

            // The subscription itself is stored as the disposable, since it is the only resource
            // to release.
            _handlers.TryAdd(trackerId, Tuple.Create(handler, isPluggedInChanged));
            return base.Activate(trackerId);
        }

        public override bool DeActivate(string trackerId)
        {
            Tuple<FallbackFirmwareUpgradeHandler, IDisposable> handler = null;
            _handlers.TryGetValue(trackerId, out handler);
            if (handler != null)
            {
                handler.Item2.Dispose();
                _handlers.Remove(trackerId);
            }
            return base.DeActivate(trackerId);
        }

        public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError)
        {
            evaluationError = null;
            // Accepts every tracker and never reports an evaluation error.
            return true;
        }
    }
}
