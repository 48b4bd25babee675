/*
 * Keeps an interactor's bounds as a stored rectangle and reports changes through two events: one
 * raised only when the bounds change, and a broader one raised for bounds changes, deletion-flag
 * updates and every "BehaviorChanged" event raised through the base class. Subclasses push new
 * bounds through SetCachedBounds, which clears the base checksum cache before notifying listeners.
 * Listeners subscribe through the interface-only events, which forward to private events. Their
 * accessors update the delegate fields with a compare-and-swap loop, so adds and removes from
 * several threads are not lost.
 */
using System;
using Tobii.EyeX.Client;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX
{
    /// <summary>
    /// An interactor with cached bounds.
    /// </summary>
    /// <seealso cref="Tobii.EyeX.Interactor" />
    public abstract class CachedBoundsInteractor : Interactor, ICachedBoundsInteractor
    {
        /// <summary>
        /// Delegate lists behind the two private events. They are written only through
        /// Interlocked.CompareExchange and read once into a local by the Raise methods.
        /// </summary>
        private EventHandler _cachedBoundsChanged;
        private EventHandler _anyDataChanged;

        protected CachedBoundsInteractor(Rect bounds, string id)
            : base(id)
        {
            _cachedBounds = bounds;
            // This handler is registered under a fresh Guid key, so it never clashes with
            // observers added under explicit keys. Every behavior add or remove on this interactor
            // thus also raises AnyDataChanged.
            AddEventHandler("BehaviorChanged", changedInteractor => RaiseAnyDataChanged());
        }

        private Rect _cachedBounds;

        public Rect CachedBounds
        {
            get { return _cachedBounds; }
        }

        #region IBehaviorsInteractorBase
        /// <summary>
        /// Sealed so that the checksum, which includes GetBounds, and snapshots always use the
        /// rectangle that SetCachedBounds maintains.
        /// </summary>
        public sealed override Rect GetBounds()
        {
            return _cachedBounds;
        }
        #endregion

        void ICachedBoundsInteractor.SetIsDeleted(bool isDeleted)
        {
            IsDeleted = isDeleted;
            // This is raised even when IsDeleted already had this value, because the setter's
            // early return does not stop this call.
            RaiseAnyDataChanged();
        }

        /// <summary>
        /// Sets the cached bounds.
        /// </summary>
        protected void SetCachedBounds(Rect bounds)
        {
            // Unchanged bounds leave the cached checksum valid and raise no events.
            if (_cachedBounds.Equals(bounds))
            {
                return;
            }

            _cachedBounds = bounds;
            // The checksum is invalidated before the events fire, so a handler that asks for it
            // gets one recomputed with the new bounds.
            InvalidateChecksum();
            RaiseCachedBoundsChanged();
            RaiseAnyDataChanged();
        }

        private event EventHandler PrivateCachedBoundsChanged
        {
            add
            {
                EventHandler initialValue;
                EventHandler value2;
                do
                {
                    // Read the current list, combine, then swap only if no other thread replaced
                    // the field meanwhile. On a mismatch, CompareExchange returns the newer list
                    // and the loop retries with it.
                    initialValue = _cachedBoundsChanged;
                    value2 = (EventHandler)Delegate.Combine(initialValue, value);
                }
                while (initialValue !=
                        System.Threading.Interlocked.CompareExchange<EventHandler>(ref _cachedBoundsChanged, value2, initialValue));
            }
            remove
            {
                EventHandler initialValue;
                EventHandler value2;
                do
                {
                    initialValue = _cachedBoundsChanged;
                    value2 = (EventHandler)Delegate.Remove(initialValue, value);
                }
                while (initialValue !=
                        System.Threading.Interlocked.CompareExchange<EventHandler>(ref _cachedBoundsChanged, value2, initialValue));
            }
        }
 
        event EventHandler ICachedBoundsInteractor.CachedBoundsChanged
        {
            add { PrivateCachedBoundsChanged += value; }
            remove { PrivateCachedBoundsChanged -= value; }
        }

        private event EventHandler PrivateAnyDataChanged
        {
            add
            {
                EventHandler initialValue;
                EventHandler value2;
                do
                {
                    initialValue = _anyDataChanged;
                    value2 = (EventHandler)Delegate.Combine(initialValue, value);
                }
                while (initialValue !=
                        System.Threading.Interlocked.CompareExchange<EventHandler>(ref _anyDataChanged, value2, initialValue));
            }
            remove
            {
                EventHandler initialValue;
                EventHandler value2;
                do
                {
                    initialValue = _anyDataChanged;
                    value2 = (EventHandler)Delegate.Remove(initialValue, value);
                }
                while (initialValue !=
                        System.Threading.Interlocked.CompareExchange<EventHandler>(ref _anyDataChanged, value2, initialValue));
            }
        }

        event EventHandler ICachedBoundsInteractor.AnyDataChanged
        {
            add { PrivateAnyDataChanged += value; }
            remove { PrivateAnyDataChanged -= value; } 
        }

        private void RaiseCachedBoundsChanged()
        {
            // Copying the field to a local means a concurrent unsubscribe that sets it to null
            // cannot cause a null call between the check and the invoke.
            var handler = _cachedBoundsChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        protected void RaiseAnyDataChanged()
        {
            var handler = _anyDataChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }
    }
}
