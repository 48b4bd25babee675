namespace Tobii.QuavaRia.Client.Interaction
{
    using System;
    using System.Windows;

    /// <summary>
    /// The current gaze point.
    /// </summary>
    public sealed class GazePoint
    {
        /// <summary>
        /// Gets the x value of the coordinate.
        /// </summary>
        public double X { get; private set; }

        /// <summary>
        /// Gets the y value of the coordinate.
        /// </summary>
        public double Y { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GazePoint"/> class.
        /// </summary>
        /// <param name="x">
        /// x value the gaze position
        /// </param>
        /// <param name="y">
        /// y value of the gaze position
        /// </param>
        public GazePoint(double x, double y)
        {
            // Coordinates are stored as given, with no range or NaN check, and cannot change after
            // construction.
            X = x;
            Y = y;
        }

        /// <summary>
        /// Converts a <see cref="System.Windows.Point"/> object to a <see cref="Tobii.QuavaRia.Client.Interaction.GazePoint"/>.
        /// </summary>
        /// <param name="p">The point to convert.</param>
        /// <returns>The converted point.</returns>
        internal static GazePoint Convert(Point p)
        {
            // X and Y are copied as they are, so a Point of (12.5, 40) becomes a GazePoint of
            // (12.5, 40).
            return new GazePoint(p.X, p.Y);
        }
    }

    /// <summary>
    /// Gaze data event args.
    /// </summary>
    public sealed class GazeDataEventArgs : EventArgs
    {
        /// <summary>
        /// Gets X coordinate of gaze position in pixels in the desktop coordinate system.
        /// </summary>
        public double X { get; private set; }

        /// <summary>
        /// Gets Y coordinate of gaze position in pixels in the desktop coordinate system.
        /// </summary>
        public double Y { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GazeDataEventArgs"/> class.
        /// </summary>
        /// <param name="x">The X coordinate in the desktop coordinate system.</param>
        /// <param name="y">The Y coordinate in the desktop coordinate system.</param>
        public GazeDataEventArgs(double x, double y) 
        {
            // Values are kept as passed, in desktop pixels, with no clamping to any screen bounds.
            X = x;
            Y = y;
        }
    }
}
