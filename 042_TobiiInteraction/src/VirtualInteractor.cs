using Tobii.Interaction.Client;

namespace Tobii.Interaction
{
    /// <summary>
    /// Represents an interactor for a virtual object in Gaze Aware. It can be used for gaze tracking and for receiving interaction events like when a user looks at it.
    /// </summary>
    public class VirtualInteractor : CachedBoundsInteractor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualInteractor"/> class.
        /// </summary>
        /// <param name="bounds"></param>
        /// <param name="id"></param>
        /// <param name="parentId"></param>
        /// <param name="windowId"></param>
        /// <param name="z"></param>
        protected internal VirtualInteractor(
            Rectangle bounds, string id, string parentId, string windowId, double z)
            : base(bounds, id)
        {
            // These setters skip RaiseAnyDataChanged. Only the public Set methods notify
            // listeners.
            ParentId = parentId;
            WindowId = windowId;
            Z = z;
        }

        /// <summary>
        /// Gets or sets the bounds. The bounds are in device coordinates: origo is the upper left corner of the screen, scaled according to the screen's DPI setting.
        /// </summary>
        /// <value>The bounds.</value>
        public Rectangle CachedBounds
        {
            // Reads and writes go through the cached-bounds base, which handles change
            // notification for bounds.
            get { return GetBounds(); }
            set { SetCachedBounds(value); }
        }

        /// <summary>
        /// Sets the parent id.
        /// </summary>
        /// <param name="parentId">The parent id.</param>
        public void SetParentId(string parentId)
        {
            ParentId = parentId;
            // Each setter raises AnyDataChanged so listeners, such as the repository's dirty
            // tracking, can resend the interactor.
            RaiseAnyDataChanged();
        }

        /// <summary>
        /// Sets the window id.
        /// </summary>
        /// <param name="windowId">The window id.</param>
        public void SetWindowId(string windowId)
        {
            WindowId = windowId;
            RaiseAnyDataChanged();
        }

        /// <summary>
        /// Sets the Z-order. Interactors with a higher Z-order will occlude interactors with a lower Z-order. If they have the same Z-order, which one is occluded is undefined.
        /// </summary>
        /// <param name="z">The z.</param>
        public void SetZ(double z)
        {
            Z = z;
            RaiseAnyDataChanged();
        }

        /// <summary>
        /// Specifies the event mask for the interactor as a boolean array. The size of this array must be the same as specified by columnCount and rowCount. The mask will be specified in input device coordinates, so the coordinates are entirely dependent on the type of eye-tracking device. The tracking areas of the eye trackers supported by the Tobii EyeX Platform SDK are all normalized between 0 and 1. This means that the mask's columnCount and rowCount correspond to a square grid on the screen.
        /// </summary>
        /// <param name="columnCount">The number of columns in the mask.</param>
        /// <param name="rowCount">The number of rows in the mask.</param>
        /// <param name="data">The actual mask data. The length of this array needs to be equal to <code>(columnCount * rowCount + 7)/8</code>.</param>
        public void SetMask(int columnCount, int rowCount, byte[] data)
        {
            // The data length must be (columnCount * rowCount + 7) / 8 bytes, one bit per cell
            // rounded up. For example, a 10 by 10 grid needs 13 bytes.
            Mask = new Mask(columnCount, rowCount, data);
            RaiseAnyDataChanged();
        }

        /// <summary>
        /// Sets the mask.
        /// </summary>
        /// <param name="mask">The mask.</param>
        public void SetMask(IMask mask)
        {
            Mask = mask;
            RaiseAnyDataChanged();
        }

        /// <summary>
        /// Sets the bounds of the event mask. If not specified, the mask bounds are the same as the true bounds of the interactor. The rectangle is specified in input device coordinates, so the coordinates are entirely dependent on the type of eye-tracking device.The tracking areas of the eye trackers supported by the Tobii EyeX Platform SDK are all normalized between 0 and 1. This means that the normalized bounds correspond to a square grid on the screen.Note that all the data will be streamed at once, so it may be a better usage of bandwidth to send data that fills the entire mask, without too many sparsely distributed zeros.
        /// </summary>
        /// <param name="maskBounds">The mask bounds.</param>
        public void SetMaskBounds(Rectangle? maskBounds)
        {
            // Null means the mask uses the interactor's own bounds.
            MaskBounds = maskBounds;
            RaiseAnyDataChanged();
        }

        /// <summary>
        /// Should be set to "true" when this interactor should be enabled, and receive events according to its mask and its bounds. This attribute is "false" by default. Please see the section titled Events occluded by other interactors for a more detailed description. 
        /// Each interactor also has an internal ("runtime") enabled status, which starts off as "false", and is updated whenever the global enabled list of interactor ids . So, the dynamic cycle you should aim for, in your core, is roughly "global enabled list arrives" -> "update isEnabled attributes" -> "send update from client to runtime" -> "runtime forms interactors a=enabled" -> "event occurs".
        /// </summary>
        /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
        public void SetIsEnabled(bool isEnabled)
        {
            // Interactors are disabled by default. Nothing is received until this is set to true
            // and a snapshot is sent.
            IsEnabled = isEnabled;
            RaiseAnyDataChanged();
        }
    }
}
