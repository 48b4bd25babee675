/*
 * Follows a Windows Forms control through a weak reference and keeps its screen rectangle as the
 * cached bounds. Location, size and parent changes on the control, and location changes on its
 * form, only set dirty flags. UpdateBounds later recomputes the rectangle, and clearing the
 * hierarchy flag moves the form subscription to whichever form now holds the control.
 */
namespace Tobii.Interaction
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Forms;
    using System;

    /// <summary>
    /// Interactor implementation for Forms. This class is internal because there is associated platform specific code (the Control type) which we do not want in the api sdk. Another way to phrase it is that there is no cross platform
    /// reason why this control needs to be public.
    /// </summary>
    internal class FormsInteractor : CachedBoundsInteractor
    {
        /// <summary>
        /// Weak, so the interactor does not keep a closed control alive; every use must handle a
        /// collected target.
        /// </summary>
        public WeakReference<Control> Control { get; private set; }

        private bool _hasDirtyHierarchy;

        [SuppressMessage("Microsoft.Design", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "No it is not. WeakReferences doesn't dispose their data.")]
        private WeakReference<Form> _form;

        public FormsInteractor(Control control, string id, string parentId, string windowId)
            : base(new Rectangle(), id)
        {
            SetParentId(parentId);
            SetWindowId(windowId);

            Control = new WeakReference<Control>(control);

            HasDirtyHierarchy = false;
            // The base was given an empty rectangle, so bounds start dirty until the first
            // UpdateBounds fills in real ones.
            HasDirtyBounds = true;
            
            control.LocationChanged += OnDirtyBounds;
            control.SizeChanged += OnDirtyBounds;
            control.ParentChanged += OnDirtyHierarchy;

            // Hooks the form's LocationChanged, because moving the form moves the control on
            // screen without changing the control's own parent-relative Location.
            Update();
        }

        public FormsInteractor(Control control, string id)
            : this(control, id, null, null)
        {
            // No parent or window id was given, so the hierarchy starts dirty and the agent fills
            // in ids and Z later.
            HasDirtyHierarchy = true;
        }

        internal bool HasDirtyHierarchy
        {
            get { return _hasDirtyHierarchy; }
            set
            {
                if (value == _hasDirtyHierarchy)
                {
                    return;
                }

                _hasDirtyHierarchy = value;

                if (!_hasDirtyHierarchy)
                {
                    // we do this check when we're setting to be non-dirty other if we reset dirtylevel it's pointless
                    Update();
                }
            }
        }

        internal bool HasDirtyBounds { get; set; }

        internal bool UpdateBounds()
        {
            Control control;
            // A collected or disposed control returns false and leaves HasDirtyBounds set, so it
            // is retried next time.
            if(!Control.TryGetTarget(out control) || control.IsDisposed)
            {
                return false;
            }

            // The client origin mapped to screen coordinates, e.g. (120, 80) with a 50x20 size
            // gives bounds X=120, Y=80, Width=50, Height=20.
            var location = control.PointToScreen(System.Drawing.Point.Empty);
            SetCachedBounds(new Rectangle
            {
                X = location.X,
                Y = location.Y,
                Width = control.Size.Width,
                Height = control.Size.Height
            });
            HasDirtyBounds = false;
            return true;
        }

        protected internal void SetParentId(string parentId)
        {
            ParentId = parentId;
        }

        protected internal void SetWindowId(string windowId)
        {
            WindowId = windowId;
        }

        protected internal void SetZ(double z)
        {
            Z = z;
        }

        private void Update()
        {
            Control control;
            if(!Control.TryGetTarget(out control))
            {
                return;
            }

            Form form = control.FindForm();
            Form prevForm = null;

            if (_form != null) 
            {
                _form.TryGetTarget(out prevForm);
            }

            // Same form, including both null, means the current subscription is already correct.
            if (form == prevForm)
                return;

            if (prevForm != null)
            {
                // Detach from the old form so its moves no longer mark this interactor dirty.
                prevForm.LocationChanged -= OnDirtyBounds;
            }

            _form = null;
            if (form != null)
            {
                _form = new WeakReference<Form>(form);
                form.LocationChanged += OnDirtyBounds;
            }
        }

        private void OnDirtyBounds(object sender, EventArgs eventArgs)
        {
            HasDirtyBounds = true;
        }

        private void OnDirtyHierarchy(object sender, EventArgs eventArgs)
        {
            HasDirtyHierarchy = true;
        }
    }
}
