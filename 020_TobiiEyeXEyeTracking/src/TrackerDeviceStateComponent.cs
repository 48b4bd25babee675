/*
 * Publishes one physical tracker's low-level state under paths rooted at "{id}": its device
 * descriptor, whether configuration is writable, and whether it is plugged in. Initial values come
 * from the constructor without notification. Later changes made through the property setters are
 * pushed to the state setter, but only when the value actually differs. GetState chooses the value
 * by the path's last segment alone, and eligibility and activation are bookkeeping only.
 */
namespace Tobii.EyeX.EyeTracking
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Tobii.EyeX.EyeTracking.DevicesCommunication;
    using Tobii.EyeX.Framework.States;
    using Tobii.EyeX.Framework.States.Components;

    public class TrackerDeviceStateComponent : ICompetingStateProvider
    {
        private static readonly IEnumerable<PropertyPath> _emptyPaths = new List<PropertyPath>(0);
        /// <summary>
        /// Receives change notifications from the three property setters.
        /// </summary>
        private readonly IStateSetter _stateSetter;
        private readonly HashSet<string> _isActiveForPaths = new HashSet<string>();

        /// <summary>
        /// Field initializers run before this body, so _providesForPaths already exists here even
        /// though it is declared below. Backing fields are assigned directly, so construction sends
        /// no state changes.
        /// </summary>
        public TrackerDeviceStateComponent(int id, DeviceDescriptor descriptor, bool isXConfigWritable, bool isPluggedIn, IStateSetter stateSetter)
        {
            Id = id;
            _descriptor = descriptor;
            _isXConfigWritable = isXConfigWritable;
            _isTrackerPluggedIn = isPluggedIn;

            // With id 3 this adds "{3}.component.tracker.lowlevel.deviceDescriptor"; Id has
            // already been set, so "id" and "Id" give the same prefix.
            _providesForPaths.Add("{" + id + "}.component.tracker.lowlevel.deviceDescriptor");
            _providesForPaths.Add("{" + id + "}.component.tracker.lowlevel.isXConfigWritable");
            _providesForPaths.Add("{" + Id + "}.component.tracker.physical.isPluggedIn");

            _stateSetter = stateSetter;
        }

        private readonly List<PropertyPath> _providesForPaths = new List<PropertyPath>();

        public int Id { get; private set; }

        private bool _isTrackerPluggedIn;

        private DeviceDescriptor _descriptor;
        public DeviceDescriptor Descriptor
        {
            get { return _descriptor; }
            set
            {
                // Uses DeviceDescriptor's Equals, so assigning an equal descriptor sends no
                // notification.
                if (_descriptor.Equals(value))
                {
                    return;
                }

                _descriptor = value;
                _stateSetter.SetStateValue("{" + Id + "}.component.tracker.lowlevel.deviceDescriptor", _descriptor);
            }
        }

        public bool IsTrackerPluggedIn
        {
            get
            {
                return _isTrackerPluggedIn;
            }
            set
            {
                // Assigning the current value is a no-op, so the state setter is only called on
                // real transitions.
                if (_isTrackerPluggedIn == value)
                {
                    return;
                }

                _isTrackerPluggedIn = value;
                _stateSetter.SetStateValue("{" + Id + "}.component.tracker.physical.isPluggedIn", _isTrackerPluggedIn);
            }
        }


        private bool _isXConfigWritable;

        public bool IsXConfigWritable
        {
            get
            {
                return _isXConfigWritable;
            }
            set
            {
                // Same change-only rule as the other setters, using the isXConfigWritable path
                // under this Id.
                if (_isXConfigWritable == value)
                {
                    return;
                }

                _isXConfigWritable = value;
                _stateSetter.SetStateValue("{" + Id + "}.component.tracker.lowlevel.isXConfigWritable", _isXConfigWritable);
            }
        }

        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            // Only the leaf is inspected, so a path with a different root but the same leaf still
            // returns this device's value. Any other leaf yields a completed task holding null.
            switch (pathToState.Leaf().Path)
            {
                case "deviceDescriptor":
                    return Task.FromResult((IStateBag)StateBag.CreateForValue(pathToState, Descriptor));
                case "isXConfigWritable":
                    return Task.FromResult((IStateBag)StateBag.CreateForValue(pathToState, IsXConfigWritable));
                case "isPluggedIn":
                    return Task.FromResult((IStateBag)StateBag.CreateForValue(pathToState, IsTrackerPluggedIn));
            }

            return Task.FromResult((IStateBag)null);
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
            get { return 2000; }

        }

        /// <summary>
        /// Always false, so no dependency paths are registered during pre-evaluation.
        /// </summary>
        public bool PreEvaluateEligibility(string param)
        {
            return false;
        }

        public bool EvaluateEligibility(string param)
        {
            return true;
        }

        /// <summary>
        /// Records the parameter only; the provided paths are fixed by the constructor and do not
        /// change on activation.
        /// </summary>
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
            get { return _isActiveForPaths.Any(); }
        }
    }
}
