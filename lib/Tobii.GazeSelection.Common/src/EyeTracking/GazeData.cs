namespace Tobii.GazeSelection.Common.EyeTracking
{
    using System;
    using System.Windows;

    public enum EyeValidity
    {
        ValidityValid,
        ValidityUnknown,
        Invalid
    }

    /// <summary>
    /// One sample from the engine: the gaze point on the screen (pixels; NaN when there is no gaze)
    /// and the eyes as the camera sees them (normalized 0..1, distances in millimetres).
    /// </summary>
    public class RawGazeCoordinateEventArgs : EventArgs
    {
        public Point GazePointData { get; set; }

        public Point CameraLeftEye { get; set; }

        public Point CameraRightEye { get; set; }

        public double DistanceLeftEye { get; set; }

        public double DistanceRightEye { get; set; }

        public EyeValidity ValidityLeftEye { get; set; }

        public EyeValidity ValidityRightEye { get; set; }
    }

    /// <summary>
    /// A gaze sample as the program uses it.
    /// </summary>
    public class GazeDataChangedEventArgs : EventArgs
    {
        public GazeDataChangedEventArgs(Point gazePoint, bool isLeftEyeValid, bool isRightEyeValid, Point leftEyeDisplayCoordinates, Point rightEyeDisplayCoordinates,
                                        double distanceLeftEye, double distanceRightEye, DateTime timestamp, bool isValid)
        {
            GazePoint = gazePoint;
            IsLeftEyeValid = isLeftEyeValid;
            IsRightEyeValid = isRightEyeValid;
            LeftEyeDisplayCoordinates = leftEyeDisplayCoordinates;
            RightEyeDisplayCoordinates = rightEyeDisplayCoordinates;
            DistanceLeftEye = distanceLeftEye;
            DistanceRightEye = distanceRightEye;
            Timestamp = timestamp;
            IsValid = isValid;
        }

        /// <summary>
        /// Screen pixels; NaN when the engine has no gaze.
        /// </summary>
        public Point GazePoint { get; private set; }

        public bool IsLeftEyeValid { get; private set; }

        public bool IsRightEyeValid { get; private set; }

        /// <summary>
        /// Where the eyes are in the camera's view (0..1), for the track status.
        /// </summary>
        public Point LeftEyeDisplayCoordinates { get; private set; }

        public Point RightEyeDisplayCoordinates { get; private set; }

        public double DistanceLeftEye { get; private set; }

        public double DistanceRightEye { get; private set; }

        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// False for a sample that only tells that gaze data has stopped.
        /// </summary>
        public bool IsValid { get; private set; }

        public bool HasGazePoint
        {
            get { return IsValid && !double.IsNaN(GazePoint.X) && !double.IsNaN(GazePoint.Y); }
        }
    }

    /// <summary>
    /// Gaze samples on the program's user interface thread.
    /// </summary>
    public interface IGazeDataProvider : IDisposable
    {
        event EventHandler<GazeDataChangedEventArgs> GazeDataChanged;
    }

    /// <summary>
    /// Smooths the eyes' camera positions of raw samples.
    /// </summary>
    public interface IEyePositionFilter
    {
        /// <returns>The left and the right eye's filtered camera positions.</returns>
        Tuple<Point, Point> Filter(RawGazeCoordinateEventArgs rawGazeData);
    }

    /// <summary>
    /// An exponential moving average of each eye's camera position; an eye that is not valid keeps
    /// its last position, so the track status does not jump while it is lost.
    /// </summary>
    public class EyePositionFilter : IEyePositionFilter
    {
        private const double Smoothing = 0.3;

        private Point? _left;
        private Point? _right;

        public Tuple<Point, Point> Filter(RawGazeCoordinateEventArgs rawGazeData)
        {
            _left = Smooth(_left, rawGazeData.CameraLeftEye, rawGazeData.ValidityLeftEye);
            _right = Smooth(_right, rawGazeData.CameraRightEye, rawGazeData.ValidityRightEye);
            return Tuple.Create(_left ?? rawGazeData.CameraLeftEye, _right ?? rawGazeData.CameraRightEye);
        }

        private static Point? Smooth(Point? previous, Point next, EyeValidity validity)
        {
            if (validity == EyeValidity.Invalid)
            {
                return previous;
            }

            if (!previous.HasValue)
            {
                return next;
            }

            return new Point(previous.Value.X + (next.X - previous.Value.X) * Smoothing, previous.Value.Y + (next.Y - previous.Value.Y) * Smoothing);
        }
    }
}
