namespace Tobii.Gaze.Core
{
    /// <summary>
    /// This type holds a calibration point's position and status.
    /// </summary>
    public struct CalibrationPointData
    {
        private readonly Point2D _truePosition;
        private readonly Point2D _leftMapPosition;
        private readonly CalibrationPointStatus _leftStatus;
        private readonly Point2D _rightMapPosition;
        private readonly CalibrationPointStatus _rightStatus;

        /// <summary>
        /// Creates a CalibrationPointData object.
        /// </summary>
        public CalibrationPointData(Point2D truePosition, Point2D leftMapPosition, CalibrationPointStatus leftStatus, Point2D rightMapPosition, CalibrationPointStatus rightStatus)
        {
            _truePosition = truePosition;
            _leftMapPosition = leftMapPosition;
            _leftStatus = leftStatus;
            _rightMapPosition = rightMapPosition;
            _rightStatus = rightStatus;
        }

        internal CalibrationPointData(Internal.DataTypes.InternalCalibrationPointData p)
        {
            _truePosition = Internal.TobiiConverter.ToPoint(p.TruePosition);
            _leftMapPosition = Internal.TobiiConverter.ToPoint(p.LeftMapPosition);
            _leftStatus = p.LeftStatus;
            _rightMapPosition = Internal.TobiiConverter.ToPoint(p.RightMapPosition);
            _rightStatus = p.RightStatus;
        }

        /// <summary>
        /// A Point2D indicating where the calibration point was located.
        /// </summary>
        public Point2D TruePosition
        {
            get { return _truePosition; }
        }

        /// <summary>
        /// The map position for the left eye.
        /// </summary>
        public Point2D LeftMapPosition
        {
            get { return _leftMapPosition; }
        }

        /// <summary>
        /// The calibration point status for the left eye.
        /// </summary>
        public CalibrationPointStatus LeftStatus
        {
            get { return _leftStatus; }
        }

        /// <summary>
        /// The map position for the right eye.
        /// </summary>
        public Point2D RightMapPosition
        {
            get { return _rightMapPosition; }
        }

        /// <summary>
        /// The calibration point status for the right eye.
        /// </summary>
        public CalibrationPointStatus RightStatus
        {
            get { return _rightStatus; }
        }

        /// <summary>
        /// Equality compares all five fields, including both eye statuses.
        /// </summary>
        public static bool operator ==(CalibrationPointData point1, CalibrationPointData point2)
        {
            return point1.Equals(point2);
        }

        public static bool operator !=(CalibrationPointData point1, CalibrationPointData point2)
        {
            return !point1.Equals(point2);
        }

        /// <summary>
        /// A boxed CalibrationPointData of any value matches; null and other types never do.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is CalibrationPointData && Equals((CalibrationPointData)obj);
        }

        public bool Equals(CalibrationPointData other)
        {
            return TruePosition.Equals(other.TruePosition) &&
                   LeftMapPosition.Equals(other.LeftMapPosition) &&
                   RightMapPosition.Equals(other.RightMapPosition) &&
                   RightStatus == other.RightStatus &&
                   LeftStatus == other.LeftStatus;
        }

        /// <summary>
        /// Statuses are left out of the hash, so points that differ only in status still hash
        /// alike, which keeps the hash consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            // XOR is order-blind: swapping the left and right map positions gives the same hash.
            return LeftMapPosition.GetHashCode() ^ RightMapPosition.GetHashCode() ^ TruePosition.GetHashCode();
        }
    }
}
