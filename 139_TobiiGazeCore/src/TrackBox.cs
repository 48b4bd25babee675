namespace Tobii.Gaze.Core
{
    using Internal.DataTypes;
    using Tobii.Gaze.Core.Internal;

    /// <summary>
    ///  The track box is the volume in space described by points in mm that is
    /// currently images by both the left and the right camera. Only in this volume can we track the gaze.
    /// The TrackBox contains eight points that describe it, the corners of its front and back cross sections.
    /// </summary>
    public struct TrackBox
    {
        /// <summary>
        /// Each native corner is converted one by one; the front and back cross sections together
        /// give the eight points of the box.
        /// </summary>
        internal TrackBox(InternalTrackBox t)
            : this()
        {
            _frontUpperRightPoint = TobiiConverter.ToPoint3D(t.FrontUpperRightPoint);
            _frontUpperLeftPoint = TobiiConverter.ToPoint3D(t.FrontUpperLeftPoint);
            _frontLowerLeftPoint = TobiiConverter.ToPoint3D(t.FrontLowerLeftPoint);
            _frontLowerRightPoint = TobiiConverter.ToPoint3D(t.FrontLowerRightPoint);
            _backUpperRightPoint = TobiiConverter.ToPoint3D(t.BackUpperRightPoint);
            _backUpperLeftPoint = TobiiConverter.ToPoint3D(t.BackUpperLeftPoint);
            _backLowerLeftPoint = TobiiConverter.ToPoint3D(t.BackLowerLeftPoint);
            _backLowerRightPoint = TobiiConverter.ToPoint3D(t.BackLowerRightPoint);
        }

        /// <summary>
        /// TrackBox compare
        /// </summary>
        /// <param name="trackBox1"></param>
        /// <param name="trackBox2"></param>
        public static bool operator ==(TrackBox trackBox1, TrackBox trackBox2)
        {
            // Delegates to the typed Equals, so == and != always agree with Equals.
            return trackBox1.Equals(trackBox2);
        }

        /// <summary>
        /// TrackBox compare
        /// </summary>
        /// <param name="trackBox1"></param>
        /// <param name="trackBox2"></param>
        /// <returns></returns>
        public static bool operator !=(TrackBox trackBox1, TrackBox trackBox2)
        {
            return !trackBox1.Equals(trackBox2);
        }

        /// <summary>
        /// TrackBox equality
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // A boxed struct is never null, so a null argument can only mean unequal.
            if (ReferenceEquals(null, obj)) return false;

            // Only another boxed TrackBox can be equal; the type test comes before the unboxing
            // cast, so other types return false instead of throwing.
            return obj is TrackBox && Equals((TrackBox)obj);
        }

        /// <summary>
        /// TrackBox equality
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(TrackBox other)
        {
            // All eight corners must match; the order of the checks does not change the result,
            // only how early it stops.
            return FrontUpperRightPoint.Equals(other.FrontUpperRightPoint) &&
                   FrontUpperLeftPoint.Equals(other.FrontUpperLeftPoint) &&
                   FrontLowerRightPoint.Equals(other.FrontLowerRightPoint) &&
                   FrontLowerLeftPoint.Equals(other.FrontLowerLeftPoint) &&
                   BackUpperRightPoint.Equals(other.BackUpperRightPoint) &&
                   BackUpperLeftPoint.Equals(other.BackUpperLeftPoint) &&
                   BackLowerRightPoint.Equals(other.BackLowerRightPoint) &&
                   BackLowerLeftPoint.Equals(other.BackLowerLeftPoint);
        }

        /// <summary>
        /// TrackBox hash function, uses Point hash functions.
        /// </summary>
        /// <returns>XOR combination of the Points' hash values</returns>
        public override int GetHashCode()
        {
            // XOR is order-independent, so two boxes with the same corners swapped between
            // positions hash alike, and two identical corners cancel each other out. Equal boxes
            // still always hash alike, which is what Equals requires.
            return FrontUpperRightPoint.GetHashCode() ^
                   FrontUpperLeftPoint.GetHashCode() ^
                   FrontLowerLeftPoint.GetHashCode() ^
                   FrontLowerRightPoint.GetHashCode() ^
                   BackUpperRightPoint.GetHashCode() ^
                   BackUpperLeftPoint.GetHashCode() ^
                   BackLowerLeftPoint.GetHashCode() ^
                   BackLowerRightPoint.GetHashCode();
        }

        /// <summary>
        /// All corner fields are readonly and set only in the constructor, so a TrackBox cannot
        /// change after it is built; a default TrackBox holds default points.
        /// </summary>
        private readonly Point3D _frontUpperRightPoint;
        /// <summary>
        /// Gets a 3D-point which describes the upper right corner of the front track box cross section
        /// </summary>
        public Point3D FrontUpperRightPoint { get { return _frontUpperRightPoint; } }

        private readonly Point3D _frontUpperLeftPoint;
        /// <summary>
        /// Gets a 3D-point which describes the upper left corner of the front track box cross section
        /// </summary>
        public Point3D FrontUpperLeftPoint { get { return _frontUpperLeftPoint; } }

        private readonly Point3D _frontLowerLeftPoint;
        /// <summary>
        /// Gets a 3D-point which describes the lower left corner of front the track box cross section
        /// </summary>
        public Point3D FrontLowerLeftPoint { get { return _frontLowerLeftPoint; } }

        private readonly Point3D _frontLowerRightPoint;
        /// <summary>
        /// Gets a 3D-point which describes the lower right corner of the front track box cross section
        /// </summary>
        public Point3D FrontLowerRightPoint { get { return _frontLowerRightPoint; } }

        private readonly Point3D _backUpperRightPoint;
        /// <summary>
        /// Gets a 3D-point which describes the upper right corner of the back track box cross section
        /// </summary>
        public Point3D BackUpperRightPoint { get { return _backUpperRightPoint; } }

        private readonly Point3D _backUpperLeftPoint;
        /// <summary>
        /// Gets a 3D-point which describes the upper left corner of the back track box cross section
        /// </summary>
        public Point3D BackUpperLeftPoint { get { return _backUpperLeftPoint; } }

        private readonly Point3D _backLowerLeftPoint;
        /// <summary>
        /// Gets a 3D-point which describes the lower left corner of back the track box cross section
        /// </summary>
        public Point3D BackLowerLeftPoint { get { return _backLowerLeftPoint; } }

        private readonly Point3D _backLowerRightPoint;
        /// <summary>
        /// Gets a 3D-point which describes the lower right corner of the back track box cross section
        /// </summary>
        public Point3D BackLowerRightPoint { get { return _backLowerRightPoint; } }
    }
}
