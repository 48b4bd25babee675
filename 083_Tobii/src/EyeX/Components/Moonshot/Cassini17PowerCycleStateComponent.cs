/*
 * Watches a power-cycle signal for built-in trackers and restarts the device by sending a custom
 * control command to a Windows service. PreEvaluateEligibility adds the per-param built-in and
 * hardware-type paths to NeedsPaths, so that EvaluateEligibility can read them together with the
 * global machine info. A param is eligible only when its tracker is built in, its hardware type is
 * G6 and the bundle manufacturer is Moonshot. Activate records the param and adds its rooted
 * power-cycle path to ObservesPaths, and DeActivate undoes both. StateChanged acts only on nodes
 * rooted at an active param.
 */
namespace Tobii.EyeX.Components.Moonshot {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.ServiceProcess;
    using Common.Extensions;
    using Tobii.Experience.Logging.Abstractions;
    using Common.PropertyBag;
    using EyeTracking;
    using EyeTracking.StateComponents;
    using Framework.States;
    using Framework.States.Components;

    [Export(typeof(ICompetingStateObserver))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class Cassini17PowerCycleStateComponent : ICompetingStateObserver {
        /// <summary>
        /// Windows accepts custom service commands only in the range 128 to 255, so this is the
        /// lowest allowed code.
        /// </summary>
        private const int RestartTrackerCommand = 128;

        private readonly IStateGetter _stateGetter;

        /// <summary>
        /// This is a relative path; Activate and DeActivate root it under "{param}" to get each
        /// tracker's observed path.
        /// </summary>
        private readonly PropertyPath _powerCyclePath = new PropertyPath("component.tracker.signal.power.cycle");

        /// <summary>
        /// These are the params currently activated. IsActive is true when any are present, and
        /// StateChanged ignores nodes whose root identity is not here.
        /// </summary>
        private readonly HashSet<string> _isActiveForPaths = new HashSet<string>();

        private readonly HashSet<PropertyPath> _needspaths = new HashSet<PropertyPath>();

        /// <summary>
        /// This is a list, not a set, so activating one param twice adds its path twice, and one
        /// DeActivate removes only one copy.
        /// </summary>
        private readonly List<PropertyPath> _observerForPaths = new List<PropertyPath>();

        [ImportingConstructor]
        public Cassini17PowerCycleStateComponent(
            [Import(typeof(IStateComponentManager))] IStateGetter stateGetter) {
            _stateGetter = stateGetter;
            // This is needed for every param because EvaluateEligibility reads BundleManufacturer
            // from the machine-info bag.
            _needspaths.Add((PropertyPath)"component.machineInfo");
            _observerForPaths.Add(_powerCyclePath);
        }

        public IEnumerable<PropertyPath> NeedsPaths {
            get { return _needspaths; }
        }

        public int Rank {
            get { return 3000; }
        }

        /// <summary>
        /// The non-short-circuit | makes both Add calls run. The result is true when either path
        /// was new, so a first call for "a" returns true and a repeat call returns false.
        /// </summary>
        public virtual bool PreEvaluateEligibility(string param) {
            var isBuiltInPath = new PropertyPath("{" + param + "}.component.tracker.physical.isBuiltIn");
            var addedIsBuiltIn = _needspaths.Add(isBuiltInPath);
            var hardwareTypePath = new PropertyPath("{" + param + "}.component.tracker.platform.hardwareType");
            return addedIsBuiltIn | _needspaths.Add(hardwareTypePath);
        }

        public bool EvaluateEligibility(
            string param, out IStateComponentEvaluationError detailedError) {
            // Despite its name, this holds the tracker's built-in flag.
            var tracker = _stateGetter.GetStateValue<bool>(
                (PropertyPath)("{" + param + "}.component.tracker.physical.isBuiltIn"));
            var isG6 = _stateGetter.GetStateValue<string>(
                           (PropertyPath)("{" + param + "}.component.tracker.platform.hardwareType")) ==
                       HardwareType.G6;
            var isMoonshot = _stateGetter.GetStateValue<IPropertyBag>((PropertyPath)"component.machineInfo")
                                         .GetValue<BundleManufacturer>("BundleManufacturer") ==
                             BundleManufacturer.Moonshot;
            detailedError = null;
            return tracker && isG6 && isMoonshot;
        }

        public bool Activate(string param) {
            _observerForPaths.Add(_powerCyclePath.AddRoot("{" + param + "}"));
            _isActiveForPaths.Add(param);

            return true;
        }

        public bool DeActivate(string param) {
            _observerForPaths.Remove(_powerCyclePath.AddRoot("{" + param + "}"));
            _isActiveForPaths.Remove(param);

            return true;
        }

        public bool IsActive {
            get { return _isActiveForPaths.Any(); }
        }

        /// <summary>
        /// Eligibility is fixed after the first evaluation, so re-evaluation is never requested.
        /// </summary>
        public bool NeedsReEvaluation(string param) {
            return false;
        }

        public IEnumerable<PropertyPath> ObservesPaths {
            get { return _observerForPaths; }
        }

        public bool IsStore {
            get { return false; }
        }

        /// <summary>
        /// For a node "{a}.component.tracker.signal.power.cycle" with "a" active, the root "{a}"
        /// gives identity "a", and the remainder matches the power-cycle path, which triggers a
        /// restart.
        /// </summary>
        public void StateChanged(IStateBag stateBag) {
            var pathInGlobalState = stateBag.RepresentsNode;
            var relativeModuleState = pathInGlobalState;

            var root = pathInGlobalState.Root();
            var calibrationProcessIdentity = string.Empty;
            var foundRootIdentity = false;
            if (root.Path.StartsWith("{")) {
                // Trim strips every leading and trailing brace, so "{{a}}" also yields "a".
                calibrationProcessIdentity = root.Path.Trim(new[] { '{', '}' });
                relativeModuleState = pathInGlobalState.DropRoot();
                foundRootIdentity = true;
            }

            // Unrooted nodes are skipped here, including the plain power-cycle path added in the
            // constructor.
            if (!foundRootIdentity || !_isActiveForPaths.Contains(calibrationProcessIdentity)) {
                // Not called for this param
                return;
            }

            if (relativeModuleState.Equals((PropertyPath)"component.tracker.signal.power.cycle")) {
                this.LogInfo("Restarting built-in device");
                // The controller is disposed right after the command. Errors from ExecuteCommand,
                // such as a missing service, are not caught here.
                using (var controller = new ServiceController("Tobii Service")) {
                    controller.ExecuteCommand(RestartTrackerCommand);
                }
            }
        }
    }
}
