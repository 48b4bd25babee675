using System.Globalization;
using System.Windows;
using Tobii.GazeViewer.Common.DisplayAreaHandling;

namespace Tobii.Configuration.Common.DisplayUtils
{
    /// <summary>
    /// This class implements a rectangle object that handles values according to the logical device independent coordinate space
    /// </summary>
    public class DiuRect
    {
        /// <summary>
        /// Holds the given point by reference. DiuPoint is mutable, so changing its X or Y moves
        /// this rectangle.
        /// </summary>
        private readonly DiuPoint _upperLeftCorner;
        private readonly DiuSize _size;

        /// <summary>
        /// DiuRect constructor
        /// </summary>
        /// <param name="upperLeftCorner">Represents the ULC (Upper Left Corner) for the rectangle</param>
        /// <param name="size">Represents the size of the rectangle</param>
        public DiuRect(DiuPoint upperLeftCorner, DiuSize size)
        {
            _size = size;
            _upperLeftCorner = upperLeftCorner;
        }

        /// <summary>
        /// Builds its own point and size, so nothing outside this rectangle shares them.
        /// </summary>
        public DiuRect(double x, double y, double width, double height)
        {
            _size = new DiuSize(width, height);
            _upperLeftCorner = new DiuPoint(x, y);
        }

        /// <summary>
        /// Returns the top (y coordinate) for the rectangle
        /// </summary>
        public double Top => _upperLeftCorner.Y;

        /// <summary>
        /// Returns the left (x coordinate) of the rectangle
        /// </summary>
        public double Left => _upperLeftCorner.X;

        /// <summary>
        /// Returns the bottom (y coordinate) of the rectangle
        /// </summary>
        public double Bottom => Top + Height;

        /// <summary>
        /// Returns the right (x coordinate) of the rectangle
        /// </summary>
        public double Right => Left + Width;

        /// <summary>
        /// Returns the width of the rectangle
        /// </summary>
        public double Width => _size.Width;

        /// <summary>
        /// Returns the height of the rectangle
        /// </summary>
        public double Height => _size.Height;

        /// <summary>
        /// Converts a DiuRect to a System.Windows.Rect
        /// </summary>
        public Rect ToRect()
        {
            // System.Windows.Rect throws on a negative width or height.
            return new Rect(Left, Top, Width, Height);
        }

        public override string ToString()
        {
            // Left;Top;Width;Height, e.g. "10;20;300;200".
            return string.Format(CultureInfo.InvariantCulture, "{0};{1};{2};{3}", Left, Top, Width, Height);
        }
    }
}
