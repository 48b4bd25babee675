namespace Tobii.Interaction
{
    using System;

    /// <summary>
    /// Base class for interactors with cached bounds.
    /// </summary>
    public abstract class CachedBoundsInteractor : Interactor, ICachedBoundsInteractor
    {
        #region Fields

        private Rectangle _cachedBounds;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CachedBoundsInteractor"/> class for the specified <paramref name="bounds"/> and <paramref name="id"/>.
        /// </summary>
        /// <param name="bounds">The bounds for the cached bounds interactor being initialized.</param>
        /// <param name="id">The id for the cached bounds interactor being initialized.</param>
        protected CachedBoundsInteractor(Rectangle bounds, string id)
            : base(id)
        {
            // The starting bounds are stored directly and raise no events, because no handler can
            // be subscribed yet.
            _cachedBounds = bounds;
            // Any change to a behavior counts as changed interactor data, so listeners see
            // behavior edits the same way as bounds edits.
            AddEventHandler("BehaviorChanged", (Action<object>)((object changedInteractor) => RaiseAnyDataChanged()));
        }

        #endregion Constructors

        #region Events

        private event EventHandler PrivateCachedBoundsChanged;

        /// <summary>
        /// The change events are exposed only through the interface, so they are reached by casting
        /// to ICachedBoundsInteractor.
        /// </summary>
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

        #endregion Events

        #region Public properties

        /// <summary>
        /// Gets the cached bounds for this interactor.
        /// </summary>
        /// <value>The cached bounds for this interactor.</value>
        public Rectangle CachedBounds { get { return _cachedBounds; } }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Get the bounds for this interactor.
        /// </summary>
        /// <returns>The bounds.</returns>
        public sealed override Rectangle GetBounds()
        {
            return _cachedBounds;
        }

        #endregion Public methods

        #region ICachedBoundsInteractor implementation

        /// <summary>
        /// A deleted flag changes the data that has to be sent, so AnyDataChanged is raised even
        /// though the bounds are unchanged.
        /// </summary>
        void ICachedBoundsInteractor.SetIsDeleted(bool isDeleted)
        {
            IsDeleted = isDeleted;
            RaiseAnyDataChanged();
        }

        #endregion ICachedBoundsInteractor implementation

        #region Protected methods

        /// <summary>
        /// Updates the interactor with the specified <paramref name="bounds"/> if they do not match the <see cref="CachedBounds"/>.
        /// </summary>
        /// <param name="bounds">The new bounds.</param>
        protected void SetCachedBounds(Rectangle bounds)
        {
            // Equal bounds return early, so a repeated layout pass raises no events and leaves the
            // checksum alone.
            if (_cachedBounds.Equals(bounds))
            {
                return;
            }

            _cachedBounds = bounds;
            // The checksum is reset before the events are raised, so a handler that reads it
            // already sees the new bounds.
            InvalidateChecksum();
            RaiseCachedBoundsChanged();
            RaiseAnyDataChanged();
        }

        #endregion Protected methods

        #region Private methods

        private void RaiseCachedBoundsChanged()
        {
            // The delegate is copied first so that a handler removed on another thread between the
            // check and the call cannot leave it null.
            EventHandler handler = PrivateCachedBoundsChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raise the AnyDataChanged event.
        /// </summary>
        protected void RaiseAnyDataChanged()
        {
            EventHandler handler = PrivateAnyDataChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        #endregion Private methods
    }
}
