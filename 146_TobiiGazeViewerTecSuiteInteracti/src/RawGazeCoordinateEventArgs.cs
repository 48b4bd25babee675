namespace Tobii.GazeViewer.TecSuiteInteraction
{
    using System;
    using System.Windows;

    /// <summary>
    /// Event arguments for raw gaze data received from the tec suite client.
    /// </summary>
    public class RawGazeCoordinateEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the position of the left eye.
        /// </summary>
        public Point LeftEyeGazePosition { get; set; }

        /// <summary>
        /// Gets or sets the position of the right eye.
        /// </summary>
        public Point RightEyeGazePosition { get; set; }

        /// <summary>
        /// Gets or sets the position of the left eye in a normalized coordinate system.
        /// </summary>
        /// <remarks>A normalized coordinateSystem where (0.0,0.0) is the upper left of the camera 
        /// and (1.0,1.0) is the lower right of the camera.
        /// </remarks>
        public Point CameraLeftEye { get; set; }

        /// <summary>
        /// Gets or sets the position of the right eye in a normalized coordinate system.
        /// </summary>
        public Point CameraRightEye { get; set; }

        /// <summary>
        /// Gets or sets the distance of the left eye.
        /// </summary>
        public double DistanceLeftEye { get; set; }

        /// <summary>
        /// Gets or sets the distance of the right eye.
        /// </summary>
        public double DistanceRightEye { get; set; }

        /// <summary>
        /// Gets or sets the validity of the left eye.
        /// </summary>
        public EyeValidity ValidityLeftEye { get; set; }

        /// <summary>
        /// Gets or sets the validity of the right eye.
        /// </summary>
        public EyeValidity ValidityRightEye { get; set; }
    }
}
