/*
 * Serves a fixed, default set of tracker properties from one in-memory bag rooted at
 * "component.tracker", and offers itself as both a competing provider and an observer. GetState
 * strips the first path segment, finds the matching node in the bag and returns a deep copy under
 * the requested path. Its rank is 1000, lower than the 2000 used by the generic and per-device
 * tracker components. It is always eligible and records which parameters it has been activated
 * for. Observed power-signal changes are received and ignored.
 */
namespace Tobii.EyeX.EyeTracking
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using Tobii.EyeX.Common;
    using Tobii.EyeX.Common.PropertyBag;
    using Tobii.EyeX.Framework.States;
    using Tobii.EyeX.Framework.States.Components;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICompetingStateProvider))]
    [Export(typeof(ICompetingStateObserver))]
    public class FallbackTrackerStateComponent : ICompetingStateProvider, ICompetingStateObserver
    {
        /// <summary>
        /// Parameters passed to Activate and not yet deactivated; a set, so activating the same
        /// parameter twice leaves one entry.
        /// </summary>
        private readonly HashSet<string> _isActiveForPaths;
        private readonly IEnumerable<PropertyPath> _providesForPaths;
        private readonly IEnumerable<PropertyPath> _observerForPaths;
        /// <summary>
        /// Shared empty sequence, so NeedsPaths reports no dependencies without allocating.
        /// </summary>
        private static readonly IEnumerable<PropertyPath> _emptyPaths = new List<PropertyPath>(0);
        private readonly StateBag _bag;

        /// <summary>
        /// DropRoot removes the leading "component", so "component.tracker.capabilities.gaze" looks
        /// up "tracker.capabilities.gaze", which matches the nested "tracker" node built in the
        /// constructor. The node's data is deep-copied, so a caller changing the returned bag
        /// cannot alter _bag.
        /// </summary>
        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            var path = pathToState.DropRoot();
            var node = _bag.GetNode(path);
            return Task.FromResult((IStateBag)new StateBag(pathToState, node.Data.CreateDeepCopy()));
        }

        public IEnumerable<PropertyPath> ProvidesPaths
        {
            get { return _providesForPaths; }
        }

        public IEnumerable<PropertyPath> NeedsPaths
        {
            get { return _emptyPaths; }
        }

        public int Rank
        {
            get { return 1000; }
        }

        /// <summary>
        /// Always false, so no dependency paths are registered before eligibility is evaluated.
        /// </summary>
        public bool PreEvaluateEligibility(string param)
        {
            return false;
        }

        /// <summary>
        /// Always true, so this component is eligible for every parameter.
        /// </summary>
        public bool EvaluateEligibility(string param)
        {
            return true;
        }

        public bool Activate(string param)
        {
            _isActiveForPaths.Add(param);
            return true;
        }

        public bool DeActivate(string param)
        {
            _isActiveForPaths.Remove(param);
            return true;
        }

        public bool IsActive
        {
            // True while at least one parameter remains activated.
            get { return _isActiveForPaths.Any(); }
        }

        public IEnumerable<PropertyPath> ObservesPaths
        {
            get { return _observerForPaths; }
        }

        public bool IsStore
        {
            get { return false; }
        }

        public void StateChanged(IStateBag stateBag)
        {
        }

        public FallbackTrackerStateComponent()
        {
            _isActiveForPaths = new HashSet<string>();

            _providesForPaths = new List<PropertyPath>
                {
                    "component.tracker.physical.isBuiltIn",
                    "component.tracker.capabilities.gaze",
                    "component.tracker.capabilities.wakeOnGaze", 
                    "component.tracker.capabilities.serviceChannel",
                    "component.tracker.platform.hardwareType"
                };

            _observerForPaths = new List<PropertyPath>
                {
                    "component.tracker.signal.power.cycle",
                    "component.tracker.signal.power.setState"
                };

            // The bag's root is "component.tracker" and its first child is "tracker", so
            // advertised paths resolve after their leading segment is dropped in GetState. Values
            // here are the fallback answers: not built in, gaze supported, no wake-on-gaze or
            // service channel, and the generic IP-based hardware type.
            _bag =

                new StateBag("component.tracker", new PropertyBagBuilder()
                    .Add("tracker", new PropertyBagBuilder()
                        .Add("physical", new PropertyBagBuilder().Add("isBuiltIn", false).Build())
                        .Add("capabilities", new PropertyBagBuilder()
                            .Add("gaze", true)
                            .Add("lowPowerPresence", false)
                            .Add("wakeOnGaze", false)
                            .Add("serviceChannel", false)
                            .Build())
                        .Add("platform", new PropertyBagBuilder().Add("hardwareType", HardwareType.GenericIpBased).Build())
                        .Build()
                    ).Build());
        }
    }
}
