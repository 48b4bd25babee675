/*
 * Holds the common interactor state (ids, depth, flags, mask). It turns that state into a snapshot
 * entry, or forwards interaction events to the behaviors that subclasses supply through Behaviors
 * and TryGetBehavior. A checksum over this state, the bounds and the behaviors is computed on
 * demand and cached. Setters clear that cache when they change state, and subclasses clear it with
 * InvalidateChecksum when their own data changes. Event registration and raising come from
 * EventHandlingBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Client;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX
{
    /// <summary>
    /// Base class for interactors.
    /// </summary>
    public abstract class InteractorBase : EventHandlingBase, IInteractor, IChecksummable
    {
        private string _parentId;
        private string _windowId;
        /// <summary>
        /// Interactors start enabled; every other field starts at its default.
        /// </summary>
        private bool _isEnabled = true;
        private double _z;
        private bool _isDeleted;
        private IMask _mask;
        private Rect _maskBounds;
        private bool _hasCachedChecksum;
        private int _cachedChecksum;

        protected InteractorBase(string id)
        {
            // Without an id, a random GUID in the 36-character hyphenated "D" form is used, so Id
            // is never null.
            Id = id ?? Guid.NewGuid().ToString("D");
        }

        #region IInteractor

        public string Id { get; private set; }

        public string ParentId
        {
            get { return _parentId; }
            protected set
            {
                // Null or empty values are ignored, so once a parent id is set it cannot be
                // cleared through this setter.
                if (string.IsNullOrEmpty(value) || value.Equals(_parentId))
                {
                    // No value or value is same as old: do nothing.
                    return;
                }
                _parentId = value;
                _hasCachedChecksum = false;
            }
        }

        public string WindowId
        {
            get { return _windowId; }
            protected set
            {
                // Unlike ParentId, this setter accepts null, which clears the window id.
                if (value == _windowId)
                {
                    // Same as old value: do nothing.
                    return;
                }
                _windowId = value;
                _hasCachedChecksum = false;
            }
        }

        public double Z
        {
            get { return _z; }
            protected set
            {
                // There is no equality check, so any assignment, even of the same value, clears
                // the cached checksum.
                _z = value;
                _hasCachedChecksum = false;
            }
        }

        public bool IsDeleted
        {
            get { return _isDeleted; }
            protected set
            {
                if (value == _isDeleted)
                {
                    // Same as old value: do nothing.
                    return;
                }
                _isDeleted = value;
                _hasCachedChecksum = false;
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            protected set
            {
                if (value == _isEnabled)
                {
                    // Same as old value: do nothing.
                    return;
                }

                _isEnabled = value;
                _hasCachedChecksum = false;
            }
        }

        public IMask Mask
        {
            get { return _mask; }
            protected set
            {
                // This is a reference comparison, so a different mask object with the same
                // contents still clears the checksum.
                if (value == _mask)
                {
                    // Same as old value: do nothing.
                    return;
                }
                _mask = value;
                _hasCachedChecksum = false;
            }
        }

        private Rect? _maskBoundsValue;

        /// <summary>
        /// Setting MaskBounds always invalidates the cached checksum.
        /// </summary>
        public Rect? MaskBounds
        {
            get { return _maskBoundsValue; }
            protected set
            {
                _maskBoundsValue = value;
                _hasCachedChecksum = false;
            }
        }

        void IInteractor.PopulateSnapshotInteractor(Model.Interactor targetInteractor)
        {
            PopulateSnapshotInteractor(targetInteractor);
        }

        void IInteractor.HandleEvent(Model.InteractionEvent interactionEvent)
        {
            HandleEvent(interactionEvent);
        }

        public abstract Rect GetBounds();

        #endregion

        #region IBehaviorsInteractorBase
        /// <summary>
        /// Populates the snapshot interactor with the data of this interactor and its enabled behaviors.
        /// </summary>
        protected virtual void PopulateSnapshotInteractor(Model.Interactor targetInteractor)
        {
            using (var bounds = targetInteractor.CreateBounds(BoundsType.Rectangular))
            {
                bounds.SetRectangularData(GetBounds());
            }
            targetInteractor.Z = Z;
            targetInteractor.IsDeleted = IsDeleted;
            targetInteractor.IsEnabled = IsEnabled;
            if (this.Mask != null)
            {
                // The mask returned by CreateMask is disposed straight away. MaskBounds is copied
                // only when a mask exists, so it is dropped for interactors without one.
                targetInteractor.CreateMask(MaskType.OneBit, Mask.ColumnCount, Mask.RowCount, Mask.Data).Dispose();
                targetInteractor.MaskBounds = MaskBounds;
            }

            // Disabled behaviors are left out of the snapshot but still count in the checksum,
            // which iterates all Behaviors.
            foreach (var behavior in Behaviors.Where(b => b.IsEnabled))
            {
                using (var targetBehavior = targetInteractor.CreateBehavior(behavior.BehaviorType))
                {
                    behavior.PopulateSnapshotBehavior(targetBehavior);
                }
            }
        }

        /// <summary>
        /// Forwards the event data to the matching behaviors.
        /// </summary>
        protected virtual void HandleEvent(Model.InteractionEvent interactionEvent)
        {
            // Go through event data and forward to matching behavior (if any).
            foreach (var eventBehavior in interactionEvent.Behaviors)
            {
                IBehavior matchingBehavior;
                // Event behaviors with no stored behavior of the same type are skipped; each match
                // receives this interactor's Id.
                if (TryGetBehavior(eventBehavior.BehaviorType, out matchingBehavior))
                {
                    matchingBehavior.HandleEvent(Id, eventBehavior);
                }
            }
        }

        public abstract IEnumerable<IBehavior> Behaviors { get; }
        public abstract bool TryGetBehavior(BehaviorType behaviorType, out IBehavior behavior);

        #endregion

        int IChecksummable.GetChecksum()
        {
            // The cached value is reused until a setter or InvalidateChecksum clears
            // _hasCachedChecksum.
            if (_hasCachedChecksum)
            {
                return _cachedChecksum;
            }

            // Each step multiplies by 23 and adds the next hash, so order matters. The seed 391 is
            // 17*23, matching the 17 seed in Interactor. For example, with an Id hash of 0 and a
            // parent hash of 4, the next line yields 391*23+4 = 8997.
            _cachedChecksum = 391 + Id.GetHashCode();
            _cachedChecksum = _cachedChecksum * 23 + _parentId.GetHashCode();
            _cachedChecksum = _cachedChecksum * 23 + _windowId.GetHashCode();
            _cachedChecksum = _cachedChecksum * 23 + _z.GetHashCode();
            _cachedChecksum = _cachedChecksum * 23 + _isDeleted.GetHashCode();
            _cachedChecksum = _cachedChecksum * 23 + _isEnabled.GetHashCode();
            // For an Interactor this adds the combined behavior checksums, and the loop below then
            // adds each behavior again.
            _cachedChecksum = _cachedChecksum * 23 + GetAdditionalChecksumData();
            _cachedChecksum = _cachedChecksum * 23 + GetBounds().GetChecksum();
            // Mask and mask bounds contribute only when present, so a missing one adds nothing
            // rather than a fixed value.
            if (_mask != null)
            {
                _cachedChecksum = _cachedChecksum * 23 + _mask.GetChecksum();
            }
            if (MaskBounds != null)
            {
                _cachedChecksum = _cachedChecksum * 23 + MaskBounds.GetValueOrDefault().GetChecksum();
            }
            foreach (var behavior in Behaviors)
            {
                _cachedChecksum = _cachedChecksum * 23 + behavior.GetChecksum();
            }

            _hasCachedChecksum = true;
            return _cachedChecksum;
        }

        /// <summary>
        /// Gets the hashable additional data for the checksum. Default value is 0.
        /// </summary>
        protected virtual int GetAdditionalChecksumData()
        {
            return 0;
        }

        protected void InvalidateChecksum()
        {
            _hasCachedChecksum = false;
        }
    }
}
