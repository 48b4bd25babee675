using System;
using System.Drawing;
using System.Windows.Forms;
using Tobii.EyeX.Client;


namespace Tobii.EyeX
{

    /// <summary>
    /// An object that contains a WinForms Control and an ID. This object is used by <see cref="FormsInteractorAgent" />
    /// and <see cref="InteractorRepository{FormsInteractor}" />.
    /// </summary>
    public class FormsInteractor : CachedBoundsInteractor
    {
        /// <summary>
        /// Set when the control's parent changes; the agent then recomputes ParentId, WindowId and
        /// Z for it.
        /// </summary>
        bool _hasDirtyHierarchy;
        /// <summary>
        /// Held weakly, like the control, so the interactor does not keep a closed form alive.
        /// </summary>
        WeakReference<Form> _form;

        /// <summary>
        ///     The Control that this interactor references
        /// </summary>
        public WeakReference<Control> Control { get; private set; }

        /// <summary>
        /// Creates a new FormsInteractor.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="id">The ID of the interactor. Must be unique per <see cref="FormsInteractorAgent" />.</param>
        /// <param name="parentId">The identifier of this interactor's  parent.</param>
        /// <param name="windowId">The identifier of the window that this interactor is enclosed by.</param>
        public FormsInteractor(Control control, string id, string parentId, string windowId)
            : base(new Rect(), id)
        {
            SetParentId(parentId);
            SetWindowId(windowId);

            Control = new WeakReference<Control>(control);
            // Setting false here is a no-op because the field already defaults to false, so Update
            // is not run by this line; it is run explicitly at the end of the constructor.
            HasDirtyHierarchy = false;
            // Bounds start dirty so the first snapshot computes screen coordinates.
            HasDirtyBounds = true;

            control.LocationChanged += OnDirtyBounds;
            control.SizeChanged += OnDirtyBounds;
            control.ParentChanged += OnDirtyHierarchy;

            // Subscribes to the enclosing form's LocationChanged, because moving the form moves
            // the control on screen without raising the control's own LocationChanged.
            Update();
        }

        /// <summary>
        ///     Creates a new interactor.
        /// </summary>
        /// <param name="control">The control to follow</param>
        /// <param name="id">An unique interactor ID to identify this interactor</param>
        public FormsInteractor(Control control, string id)
            : this(control, id, null, null)
        {
            // Without known parent or window IDs the hierarchy must be resolved by the agent
            // before the first snapshot.
            HasDirtyHierarchy = true;
        }

        internal bool HasDirtyHierarchy
        {
            get { return _hasDirtyHierarchy; }
            set
            {
                if (value == _hasDirtyHierarchy)
                    return;

                _hasDirtyHierarchy = value;

                // Clearing the flag re-checks the enclosing form, since a parent change may have
                // moved the control to another form.
                if (!_hasDirtyHierarchy)
                    Update();
            }
        }

        internal bool HasDirtyBounds { get; set; }

        internal bool UpdateBounds()
        {
            Control control;
            // Get control reference to prevent
            // race conditions when setting the control dirty
            if (!Control.TryGetTarget(out control))
                return false;
            // Disposed controls have no handle; PointToScreen would throw.
            if (control.IsDisposed)
                return false;
            // Bounds are in screen coordinates, taken from the control's client origin, using the
            // control's full Size.
            Point location = control.PointToScreen(Point.Empty);
            SetCachedBounds(new Rect
            {
                X = location.X,
                Y = location.Y,
                Width = control.Size.Width,
                Height = control.Size.Height
            });
            HasDirtyBounds = false;
            return true;
        }

        protected internal void SetParentId(String parentId)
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

        void Update()
        {
            Control control;
            // Get control reference to prevent
            // race conditions when setting the control dirty
            if (!Control.TryGetTarget(out control))
                return;
            Form currentForm = control.FindForm();
            Form oldForm = null;
            if (_form != null)
                _form.TryGetTarget(out oldForm);
            // Same form (or both null): the existing LocationChanged subscription stays valid.
            if (currentForm == oldForm)
                return;
            // Unsubscribed from the old form so its moves stop marking this interactor dirty. When
            // the control leaves all forms, _form is cleared.
            if (oldForm != null)
                oldForm.LocationChanged -= OnDirtyBounds;
            _form = null;
            if (currentForm != null)
            {
                _form = new WeakReference<Form>(currentForm);
                currentForm.LocationChanged += OnDirtyBounds;
            }
        }

        void OnDirtyBounds(object sender, EventArgs eventArgs)
        {
            HasDirtyBounds = true;
        }

        void OnDirtyHierarchy(object sender, EventArgs eventArgs)
        {
            HasDirtyHierarchy = true;
        }

    }

}
