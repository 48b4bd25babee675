/*
 * Tracks which keys and mouse inputs are acquired, combining this profile's own state with that of
 * any child profiles. Keys live in a dictionary from VirtualKey to bool. Acquiring sets an entry
 * to true, and unacquiring sets an existing entry to false without removing it. Each mouse move or
 * scroll getter, and IsButtonAcquired, returns true if the local value is true or if any child
 * reports true, so a child's acquisition shows through even after a local reset.
 * AnyMouseButtonAcquired is the one flag not combined with children. Clear resets only the local
 * keys and the move and scroll flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Input.Keyboard;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.Acquisition
{
    public class AggregatedInputAcquisitionProfile : IInputAcquisitionProfile
    {
        /// <summary>
        /// Starts with an empty delegate so the setter can raise it without a null check.
        /// </summary>
        public event EventHandler AnyMouseButtonAcquiredChanged = delegate { };

        /// <summary>
        /// A false value marks a key that was unacquired; it reads the same as a key that was never
        /// added.
        /// </summary>
        private readonly Dictionary<VirtualKey, bool> _acquiredKeys;
        private bool _isMouseMoveAcquired;
        private bool _isMouseVerticalScrollAcquired;
        private bool _isMouseHorizontalScrollAcquired;
        private bool _anyMouseButtonAcquired;

        public bool AnyMouseButtonAcquired
        {
            get { return _anyMouseButtonAcquired; }
            set
            {
                // Returning early on an unchanged value means subscribers are notified only of
                // real transitions.
                if (_anyMouseButtonAcquired == value)
                {
                    return;
                }

                _anyMouseButtonAcquired = value;
                AnyMouseButtonAcquiredChanged(this, EventArgs.Empty);
            }
        }

        public bool IsMouseMoveAcquired
        {
            get
            {
                // && binds tighter than ||, so a true local flag short-circuits; otherwise there
                // must be a child list with at least one child reporting true. Setting false
                // therefore clears only the local part.
                return _isMouseMoveAcquired || ChildProfiles != null && ChildProfiles.Any(p => p.IsMouseMoveAcquired);
            }
            set { _isMouseMoveAcquired = value; }
        }

        public bool IsMouseVerticalScrollAcquired
        {
            get
            {
                return _isMouseVerticalScrollAcquired || ChildProfiles != null &&
                       ChildProfiles.Any(p => p.IsMouseVerticalScrollAcquired);
            }
            set { _isMouseVerticalScrollAcquired = value; }
        }

        public bool IsMouseHorizontalScrollAcquired
        {
            get
            {
                return _isMouseHorizontalScrollAcquired || ChildProfiles != null &&
                       ChildProfiles.Any(p => p.IsMouseHorizontalScrollAcquired);
            }
            set { _isMouseHorizontalScrollAcquired = value; }
        }

        /// <summary>
        /// Created empty in the constructor; callers add or remove child profiles on this list
        /// directly.
        /// </summary>
        public List<IInputAcquisitionProfile> ChildProfiles { get; private set; }

        public AggregatedInputAcquisitionProfile()
        {
            ChildProfiles = new List<IInputAcquisitionProfile>();
            _acquiredKeys = new Dictionary<VirtualKey, bool>();
        }

        /// <summary>
        /// Only KeyData.Key is checked locally, and ContainsKey comes first so unknown keys do not
        /// throw. For example, after AcquireKey(A) and then UnacquireKey(A), A maps to false, the
        /// local check fails, and the children decide.
        /// </summary>
        public bool IsButtonAcquired(KeyData key)
        {
            if (_acquiredKeys.ContainsKey(key.Key) && _acquiredKeys[key.Key])
            {
                return true;
            }

            return ChildProfiles != null && ChildProfiles.Any(p => p.IsButtonAcquired(key));
        }

        public void Clear()
        {
            _acquiredKeys.Clear();
            _isMouseMoveAcquired = false;
            _isMouseHorizontalScrollAcquired = false;
            _isMouseVerticalScrollAcquired = false;
        }

        public void AcquireKey(VirtualKey key)
        {
            _acquiredKeys[key] = true;
        }

        /// <summary>
        /// Each member key is marked on its own, so IsButtonAcquired is true for any single key of
        /// the composite.
        /// </summary>
        public void AcquireKey(CompositeVirtualKey compositeKey)
        {
            foreach (var key in compositeKey.Keys)
            {
                _acquiredKeys[key] = true;
            }
        }

        /// <summary>
        /// Only keys already present are flipped to false; keys never acquired are not added.
        /// </summary>
        public void UnacquireKey(CompositeVirtualKey compositeKey)
        {
            foreach (var key in compositeKey.Keys)
            {
                if (_acquiredKeys.ContainsKey(key))
                {
                    _acquiredKeys[key] = false;
                }
            }
        }

        public void UnacquireKey(VirtualKey key)
        {
            if (_acquiredKeys.ContainsKey(key))
            {
                _acquiredKeys[key] = false;
            }
        }
    }
}
