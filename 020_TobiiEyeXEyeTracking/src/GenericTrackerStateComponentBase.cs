/*
 * Shared logic for tracker components that compete to describe a device, identified by a "{param}"
 * path root. Eligibility is checked in two steps: the pre-evaluation registers the
 * device-descriptor path as a need, and the evaluation reads that descriptor and asks the subclass
 * whether the hardware matches. On activation each unrooted provided path is copied under
 * "{param}", and GetState answers those paths. It returns the subclass's hardware type for any
 * "hardwareType" leaf and otherwise calls the registered action with the parameter.
 */
namespace Tobii.EyeX.EyeTracking
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Threading.Tasks;
    using Tobii.EyeX.EyeTracking.DevicesCommunication;
    using Tobii.EyeX.Framework.States;
    using Tobii.EyeX.Framework.States.Components;

    public abstract class GenericTrackerStateComponentBase : ICompetingStateProvider
    {
        protected readonly IStateGetter _stateGetter;
        /// <summary>
        /// Descriptor paths registered during pre-evaluation; entries are only added, never removed
        /// on deactivation.
        /// </summary>
        protected readonly HashSet<PropertyPath> _needspaths = new HashSet<PropertyPath>();

        protected readonly HashSet<string> _isActiveForPaths = new HashSet<string>();

        /// <summary>
        /// Holds both the unrooted templates and their "{param}" copies created by Activate.
        /// </summary>
        protected readonly HashSet<PropertyPath> _providesForPaths = new HashSet<PropertyPath>
                {
                    "component.tracker.platform.hardwareType"
                };

        /// <summary>
        /// Keyed by the unrooted path. Every provided path other than hardwareType needs an entry
        /// here, or GetState throws KeyNotFoundException.
        /// </summary>
        protected readonly Dictionary<PropertyPath, Func<string, bool>> _providesByAction = new Dictionary<PropertyPath, Func<string, bool>>();

        public abstract string HardwareType { get; }

        protected abstract bool HardwareIsProperType(DeviceDescriptor descriptor);

        protected GenericTrackerStateComponentBase(IStateGetter stateGetter)
        {
            _stateGetter = stateGetter;
        }


        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            // Checked first, so hardwareType never needs an action, whatever its root.
            if (pathToState.Leaf().Path == "hardwareType")
            {
                return Task.FromResult((IStateBag)StateBag.CreateForValue(pathToState, HardwareType));
            }

            if (_providesForPaths.Contains(pathToState))
            {
                var path = pathToState;
                var root = pathToState.Root();
                string param = string.Empty;
                // For "{3}.component.tracker.physical.isBuiltIn", param becomes "3" and path
                // becomes the unrooted key. An unrooted request calls the action with an empty
                // param.
                if (root.Path.StartsWith("{"))
                {
                    param = root.Path.Trim(new[] { '{', '}' });
                    path = pathToState.DropRoot();
                }

                return Task.FromResult((IStateBag)StateBag.CreateForValue(pathToState, _providesByAction[path](param)));
            }

            // Paths that are not provided yield a completed task holding null, not a fault.
            return Task.FromResult((IStateBag)null);
        }

        public IEnumerable<PropertyPath> ProvidesPaths
        {
            get
            {
                return _providesForPaths;
            }
        }

        public IEnumerable<PropertyPath> NeedsPaths
        {
            get
            {
                return _needspaths;
            }
        }

        public virtual int Rank
        {
            get
            {
                return 2000;
            }
        }

        public virtual bool PreEvaluateEligibility(string param)
        {
            var needPath = new PropertyPath("{" + param + "}.component.tracker.lowlevel.deviceDescriptor");
            // Returns true only the first time a given param is registered, because HashSet.Add
            // returns false for duplicates.
            return _needspaths.Add(needPath);
        }

        public virtual bool EvaluateEligibility(string param)
        {
            var needPath = new PropertyPath("{" + param + "}.component.tracker.lowlevel.deviceDescriptor");
            // Blocks until the descriptor state is available, and then defers the type test to the
            // subclass.
            DeviceDescriptor descriptor = _stateGetter.GetState(needPath).Result.GetValue<DeviceDescriptor>(needPath);
            return this.HardwareIsProperType(descriptor);
        }

        public virtual bool Activate(string param)
        {
            // The ToList snapshot is required because the set is modified inside the loop. Only
            // unrooted templates are copied, so activating "3" adds
            // "{3}.component.tracker.platform.hardwareType" and similar paths.
            foreach (var path in _providesForPaths.Where(path => !path.Root().Path.StartsWith("{")).ToList())
            {
                _providesForPaths.Add(path.AddRoot("{" + param + "}"));
            }

            _isActiveForPaths.Add(param);
            return true;
        }

        public virtual bool DeActivate(string param)
        {
            // Removes only the copies rooted at "{param}" and leaves the templates and other
            // parameters' copies in place.
            foreach (var path in _providesForPaths.Where(path => path.Root().Path == "{" + param + "}").ToList())
            {
                _providesForPaths.Remove(path);
            }

            _isActiveForPaths.Remove(param);
            return true;
        }

        public bool IsActive
        {
            get { return _isActiveForPaths.Any(); }
        }
    }
}
