using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    /// <summary>
    /// Base class for interactors.
    /// If you expose and store behaviors outside this class,
    /// you are responseable for keeping it synchronized.
    /// </summary>
    public abstract class InteractorBase : EventHandlingBase, IInteractor, IChecksummable
    {
        private string _parentId;
        private string _windowId;
        private double _z;
        private bool _isDeleted;
        private bool _isEnabled = true;
        private IMask _mask;
        private Rectangle? _maskBounds;

        //Checksum handling
        private bool _hasCachedChecksum;
        private int _cachedChecksum;

        private static readonly Rectangle DisabledBounds = new Rectangle
        {
            X = double.PositiveInfinity,
            Y = double.PositiveInfinity,
            Width = 1,
            Height = 1,
        };

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">Interactor Id. Generated if passed value is null.</param>
        protected InteractorBase(string id)
        {
            // A null id is replaced by a new GUID in "D" form, so Id is never null.
            this.Id = id ?? Guid.NewGuid().ToString("D");
        }
        /// <summary>
        /// Interactor id.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Identifier for the parent interactor.
        /// </summary>
        public string ParentId
        {
            get
            {
                return _parentId;
            }
            protected set
            {
                // Null or empty values are ignored, so once set, ParentId cannot be cleared again
                // through this setter.
                if (string.IsNullOrEmpty(value) || value.Equals(_parentId))
                {
                    return;
                }

                _parentId = value;
                // Every setter that changes checksum input clears the cache, so the next
                // GetChecksum recomputes it.
                _hasCachedChecksum = false;
            }
        }

        /// <summary>
        /// Identifier for the window.
        /// </summary>
        public string WindowId
        {
            get
            {
                return _windowId;
            }
            protected set
            {
                if (value == _windowId) return;
                _windowId = value;
                _hasCachedChecksum = false;
            }
        }

        /// <summary>
        /// Z value.
        /// </summary>
        public double Z
        {
            get
            {
                return _z;
            }
            protected set
            {
                // Unlike the other setters, this one has no equality check, so setting the same Z
                // still clears the cached checksum.
                _z = value;
                _hasCachedChecksum = false;
            }
        }

        /// <summary>
        /// True if interactor has been deleted.
        /// </summary>
        public bool IsDeleted
        {
            get
            {
                return _isDeleted;
            }
            protected set
            {
                if (value == _isDeleted) return;
                _isDeleted = value;
                _hasCachedChecksum = false;
            }
        }

        /// <summary>
        /// Inform the engine if interactor is enabled or not.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            protected set
            {
                if (value == _isEnabled) return;
                _isEnabled = value;
                _hasCachedChecksum = false;
            }
        }

        /// <summary>
        /// Get the behaviors.
        /// </summary>
        public abstract IEnumerable<IBehavior> Behaviors { get; }

        /// <summary>
        /// Try to fetch a behavior.
        /// </summary>
        /// <param name="behaviorType">Behavior type to fetch.</param>
        /// <param name="behavior">Null if has no behaviors.</param>
        /// <returns>True if interactor has a matching behavior.</returns>
        public abstract bool TryGetBehavior(BehaviorType behaviorType, out IBehavior behavior);

        public IMask Mask
        {
            get { return _mask; }
            protected set
            {
                // Masks are compared by reference, so changing the data inside the same mask
                // object does not clear the checksum; call InvalidateChecksum for that.
                if (ReferenceEquals(value, _mask)) return;
                _mask = value;
                _hasCachedChecksum = false;
            }
        }
        public Rectangle? MaskBounds
        {
            get { return _maskBounds; }
            protected set
            {
                _maskBounds = value;
                _hasCachedChecksum = false;
            }
        }

        /// <summary>
        /// Get the interactor bounds, required.
        /// </summary>
        /// <returns>Interactor bounds or (+∞, +∞) if disabled.</returns>
        public abstract Rectangle GetBounds();

        void IInteractor.PopulateSnapshotInteractor(EyeX.Client.Interactor targetInteractor)
        {
            this.PopulateSnapshotInteractor(targetInteractor);
        }

        void IInteractor.HandleEvent(InteractionEvent interactionEvent)
        {
            this.HandleEvent(interactionEvent);
        }

        /// <summary>
        /// Inheriting classes that do not want to override PopulateSnapshotInteractor can still add behaviors by handling this method.
        /// </summary>
        /// <param name="targetInteractor"></param>
        protected virtual void PopulateSnapshotInteractor(EyeX.Client.Interactor targetInteractor)
        {
            var bounds = this.GetBounds();
            var disabled = false;
            // Only Width is checked; a zero height with a positive width is sent as it is.
            if (bounds.Width <= 0)
            {
                disabled = true;
                bounds = DisabledBounds;
            }

            using (var interactorBounds = targetInteractor.CreateBounds(BoundsType.Rectangular))
            {
                interactorBounds.SetRectangularData(bounds.ToRect());
            }
            
            targetInteractor.Z = Z;
            targetInteractor.IsDeleted = IsDeleted;
            // An interactor can be enabled yet still sent as disabled when its bounds are empty.
            targetInteractor.IsEnabled = IsEnabled && !disabled;
            if (Mask != null)
            { 
                // The mask handle is disposed at once; the snapshot keeps its data.
                var tmp = targetInteractor.CreateMask(MaskType.Floats, Mask.ColumnCount, Mask.RowCount, Mask.Data);
                tmp.Dispose();
                targetInteractor.MaskBounds = MaskBounds?.ToRect();
            }

            // Disabled behaviours are left out of the snapshot, but they still count in the
            // checksum.
            foreach (var behavior in Behaviors.Where(b => b.IsEnabled))
            {
                using (var interactorBehavior = targetInteractor.CreateBehavior(behavior.BehaviorType))
                {
                    behavior.PopulateSnapshotBehavior(interactorBehavior);
                }
            }
        }

        /// <summary>
        /// Inheriting classes that do not want to override HandleEvent can still get behaviors events sent their way by handling this method.
        /// </summary>
        /// <param name="interactionEvent"></param>
        protected virtual void HandleEvent(InteractionEvent interactionEvent)
        {
            // Event behaviours this interactor does not have are skipped without error.
            foreach (var behavior in interactionEvent.Behaviors)
            {
                IBehavior interactorBehavior;
                if (!this.TryGetBehavior(behavior.BehaviorType, out interactorBehavior))
                {
                    continue;
                }

                interactorBehavior.HandleEvent(Id, behavior);
            }
        }

        int IChecksummable.GetChecksum()
        {
            if (_hasCachedChecksum)
            {
                return _cachedChecksum;
            }

            // A running hash: start from 391 plus the id hash, then for each field multiply by 23
            // and add that field's hash. Integer overflow just wraps in an unchecked context.
            _cachedChecksum = 391 + this.Id.GetHashCode();
            if (_parentId != null)
            {
                _cachedChecksum = _cachedChecksum * 23 + _parentId.GetHashCode();
            }
            if (_windowId != null)
            {
                _cachedChecksum = _cachedChecksum * 23 + _windowId.GetHashCode();
            }
            _cachedChecksum = _cachedChecksum * 23 + _z.GetHashCode();
            _cachedChecksum = _cachedChecksum * 23 + _isDeleted.GetHashCode();
            _cachedChecksum = _cachedChecksum * 23 + _isEnabled.GetHashCode();
            _cachedChecksum = _cachedChecksum * 23 + this.GetAdditionalChecksumData();
            // Bounds are not cached state and do not clear the cache, so bounds changes must call
            // InvalidateChecksum.
            _cachedChecksum = _cachedChecksum * 23 + GetBounds().GetChecksum();
            if (_mask != null)
            {
                _cachedChecksum = _cachedChecksum * 23 + _mask.GetChecksum();
            }
            if (MaskBounds != null)
            { 
                _cachedChecksum = _cachedChecksum * 23 + ((Rectangle)MaskBounds).GetChecksum();
            }

            // In Interactor, behaviours are also hashed through GetAdditionalChecksumData, so each
            // behaviour counts twice; both places must stay in step.
            foreach (var behavior in Behaviors)
            {
                _cachedChecksum = _cachedChecksum * 23 + behavior.GetChecksum();
            }
            _hasCachedChecksum = true;
            return _cachedChecksum;
        }

        protected virtual int GetAdditionalChecksumData()
        {
            return 0;
        }

        /// <summary>
        /// Recalculates the checksum when next GetChecksum is called. Should be called when ever something affecting it changes.
        /// </summary>
        protected void InvalidateChecksum()
        {
            _hasCachedChecksum = false;
        }
    }
}
