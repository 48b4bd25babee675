namespace Tobii.QuavaRia.Client.Interaction
{
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// The screen bound interaction region.
    /// </summary>
    public class ScreenBoundInteractionRegion : GenericInteractionRegion<ScreenBoundInteractionRegionIdentifier>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenBoundInteractionRegion"/> class.
        /// </summary>
        /// <param name="bounds">
        /// The bounding rectangle of the screen bound interaction region in the desktop coordinate system.
        /// </param>
        public ScreenBoundInteractionRegion(Rect bounds)
            : base(new ScreenBoundInteractionRegionIdentifier(bounds))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenBoundInteractionRegion"/> class.
        /// </summary>
        /// <param name="x">
        /// The X coordinate of the bounding rectangle of the screen bound interaction region in the desktop coordinate
        /// system.
        /// </param>
        /// <param name="y">
        /// The Y coordinate of the bounding rectangle of the screen bound interaction region in the desktop coordinate
        /// system.
        /// </param>
        /// <param name="width">
        /// The width of the bounding rectangle of the screen bound interaction region.
        /// </param>
        /// <param name="height">
        /// The height of the bounding rectangle of the screen bound interaction region.
        /// </param>
        public ScreenBoundInteractionRegion(double x, double y, double width, double height)
            : base(new ScreenBoundInteractionRegionIdentifier(new Rect(x, y, width, height)))
        {
        }

        /// <summary>
        /// Gets the screen bound interaction region boundaries in screen coordinates.
        /// </summary>
        public override Geometry BoundingGeometry
        {
            get
            {
                // With no rectangle set, an empty geometry is returned instead of reading Value
                // from a null Rect?.
                if (this.RegionIdentifier.Region == null)
                {
                    return new RectangleGeometry();
                }
                else
                {
                    // A new geometry is built on every read, so later changes to Region are never
                    // seen by an earlier returned instance.
                    return new RectangleGeometry(this.RegionIdentifier.Region.Value);
                }
            }
        }

        /// <summary>
        /// Gets or sets bounding rectangle of the screen bound interaction region.
        /// </summary>
        public Rect? Region
        {
            get
            {
                // The rectangle lives only in the identifier, so the region and its identifier can
                // never hold different bounds.
                return this.RegionIdentifier.Region;
            }

            set
            {
                // Setting a rectangle here changes how this identifier compares with others,
                // because Equals reads Region.
                this.RegionIdentifier.Region = value;
            }
        }

        /// <summary>
        /// Gets the X coordinate of the bounding rectangle of the screen bound interaction region.
        /// </summary>
        public double X
        {
            get
            {
                // With no region, default(Rect) is used, so X reads 0 instead of throwing.
                return (this.Region ?? default(Rect)).X;
            }
        }

        /// <summary>
        /// Gets the Y coordinate of the bounding rectangle of the screen bound interaction region.
        /// </summary>
        public double Y
        {
            get
            {
                // With no region, Y reads 0, the same as X.
                return (this.Region ?? default(Rect)).Y;
            }
        }

        /// <summary>
        /// Gets the width of the bounding rectangle of the screen bound interaction region. This is 0 if no region
        /// is set.
        /// </summary>
        public double Width
        {
            get
            {
                // With no region, Width reads 0. Rect.Empty is not used here, because its Width is
                // negative infinity.
                return (this.Region ?? default(Rect)).Width;
            }
        }

        /// <summary>
        /// Gets the height of the bounding rectangle of the screen bound interaction region. This is 0 if no region
        /// is set.
        /// </summary>
        public double Height
        {
            get
            {
                // With no region, Height reads 0, the same as Width.
                return (this.Region ?? default(Rect)).Height;
            }
        }

        /// <summary>
        /// Sets the bounding rectangle of the screen bound interaction region
        /// </summary>
        /// <param name="x">The X coordinate of the bounding rectangle</param>
        /// <param name="y">The Y coordinate of the bounding rectangle</param>
        /// <param name="width">The width of the bounding rectangle of the screen bound interaction region.</param>
        /// <param name="height">The height of the bounding rectangle of the screen bound interaction region.</param>
        public void SetRegion(double x, double y, double width, double height)
        {
            // The Rect constructor throws ArgumentException for a negative width or height, so
            // SetRegion(0, 0, -1, 5) fails here.
            this.Region = new Rect(x, y, width, height);
        }
    }
}
