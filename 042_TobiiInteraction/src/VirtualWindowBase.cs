/*
 * Base for virtual windows: an interactor with caller-set bounds and a single
 * VirtualWindowBehavior, built from NonOccluding and the subclass's IsZLinkedToWindow. Setters
 * store the new state, invalidate the checksum and raise private events. Those events can be
 * reached only through the explicit ICachedBoundsInteractor members, so listeners must subscribe
 * through that interface. A bounds change raises CachedBoundsChanged before AnyDataChanged.
 */
using System;
using System.Collections.Generic;

using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    /// <summary>
    /// Abstract interactor object that is used to base virtual windows on.
    /// </summary>
    public abstract class VirtualWindowBase : InteractorBase, ICachedBoundsInteractor
    {
        private Rectangle _bounds;
        private bool _nonOccluding;
        private VirtualWindowBehavior _behavior;

        protected abstract bool IsZLinkedToWindow { get; }

        internal VirtualWindowBase(string name, Rectangle bounds, bool nonOccluding, int z)
            : base(Snapshot.GenerateVirtualWindowId(name))
        {
            _bounds = bounds;
            // This runs the NonOccluding setter, which already creates the behavior and calls the
            // abstract IsZLinkedToWindow before the subclass constructor body runs. Overrides must
            // therefore not depend on subclass fields.
            NonOccluding = nonOccluding;
            Z = z;
            ParentId = "_VWId";
        }



        public bool NonOccluding
        {
            get { return _nonOccluding; }
            set
            {
                _nonOccluding = value;

                if (_behavior == null)
                {
                    _behavior = new VirtualWindowBehavior(NonOccluding, IsZLinkedToWindow);
                }

                // Keeps the flag of an already existing behavior in step with the property.
                _behavior.NonOccluding = value;

                // The checksum data includes _nonOccluding, so a stale checksum would hide this
                // change.
                InvalidateChecksum();

                RaiseAnyDataChanged();
            }
        }

        public override IEnumerable<IBehavior> Behaviors
        {
            get
            {
                if (_behavior == null)
                {
                    _behavior = new VirtualWindowBehavior(NonOccluding, IsZLinkedToWindow);
                }

                return new[] { _behavior };
            }
        }

        public sealed override Rectangle GetBounds()
        {
            return _bounds;
        }

        /// <summary>
        /// Sets the bounds.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        public void SetBounds(Rectangle bounds)
        {
            // Setting equal bounds is a no-op: the checksum is not invalidated and no events fire.
            if (_bounds.Equals(bounds))
                return;

            _bounds = bounds;
            InvalidateChecksum();
            RaiseCachedBoundsChanged();
            RaiseAnyDataChanged();
        }

        public sealed override bool TryGetBehavior(
            BehaviorType behaviorType, out IBehavior behavior)
        {
            // Only the VirtualWindow behavior type is served; any other type returns false with a
            // null behavior.
            if (behaviorType != BehaviorType.VirtualWindow)
            {
                behavior = null;
                return false;
            }
            if (_behavior == null)
            {
                _behavior = new VirtualWindowBehavior(NonOccluding, IsZLinkedToWindow);
            }
            behavior = _behavior;
            return true;
        }

        public Rectangle CachedBounds
        {
            get { return _bounds; }
        }

        /// <summary>
        /// Only the non-occluding flag is added to the base checksum data here.
        /// </summary>
        protected override int GetAdditionalChecksumData()
        {
            return _nonOccluding.GetHashCode();
        }

        void ICachedBoundsInteractor.SetIsDeleted(bool isDeleted)
        {
            IsDeleted = isDeleted;
            RaiseAnyDataChanged();
        }

        private event EventHandler PrivateCachedBoundsChanged;

        event EventHandler ICachedBoundsInteractor.CachedBoundsChanged
        {
            add { PrivateCachedBoundsChanged += value; }
            remove { PrivateCachedBoundsChanged -= value; }
        }

        private event EventHandler PrivateAnyDataChanged;

        event EventHandler ICachedBoundsInteractor.AnyDataChanged
        {
            add { PrivateAnyDataChanged += value; }
            remove { PrivateAnyDataChanged -= value; }
        }

        private void RaiseCachedBoundsChanged()
        {
            // Copying the handler to a local first means an unsubscribe that races with this call
            // cannot null it between the check and the invoke.
            var handler = PrivateCachedBoundsChanged;
            handler?.Invoke(this, new EventArgs());
        }

        protected void RaiseAnyDataChanged()
        {
            var handler = PrivateAnyDataChanged;
            handler?.Invoke(this, new EventArgs());
        }
    }
}
