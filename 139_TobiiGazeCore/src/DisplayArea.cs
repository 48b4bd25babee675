/*
 * Describes a screen-like rectangle in 3D by three of its corners: top-left, top-right and
 * bottom-left. Values come either from the caller or from a native display-area struct whose
 * points are converted one by one. Equality and hashing both cover all three corners.
 */
using Tobii.Gaze.Core.Internal.DataTypes;

namespace Tobii.Gaze.Core
{
    /// <summary>
    /// This struct represents a display area (screen or similar) by the positions of its corners.
    /// </summary>
    public struct DisplayArea
    {
        private readonly Point3D _topLeft;
        private readonly Point3D _topRight;
        private readonly Point3D _bottomLeft;

        /// <summary>
        /// Creates a DisplayArea object.
        /// </summary>
        public DisplayArea(Point3D topLeft, Point3D topRight, Point3D bottomLeft)
        {
            _topLeft = topLeft;
            _topRight = topRight;
            _bottomLeft = bottomLeft;
        }

        /// <summary>
        /// Each native corner goes through TobiiConverter.ToPoint3D, so the public struct holds
        /// only managed Point3D values.
        /// </summary>
        internal DisplayArea(InternalDisplayArea internalDisplayArea)
        {
            _topLeft = Internal.TobiiConverter.ToPoint3D(internalDisplayArea.TopLeft);
            _topRight = Internal.TobiiConverter.ToPoint3D(internalDisplayArea.TopRight);
            _bottomLeft = Internal.TobiiConverter.ToPoint3D(internalDisplayArea.BottomLeft);
        }

        public Point3D TopLeft
        {
            get { return _topLeft; }
        }

        public Point3D TopRight
        {
            get { return _topRight; }
        }

        public Point3D BottomLeft
        {
            get { return _bottomLeft; }
        }

        public static bool operator ==(DisplayArea displayArea1, DisplayArea displayArea2)
        {
            return displayArea1.Equals(displayArea2);
        }

        public static bool operator !=(DisplayArea displayArea1, DisplayArea displayArea2)
        {
            return !displayArea1.Equals(displayArea2);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is DisplayArea && Equals((DisplayArea)obj);
        }

        /// <summary>
        /// All three corners must match. This relies on Point3D's own Equals for each coordinate
        /// comparison.
        /// </summary>
        public bool Equals(DisplayArea other)
        {
            return TopLeft.Equals(other.TopLeft) &&
                   TopRight.Equals(other.TopRight) &&
                   BottomLeft.Equals(other.BottomLeft);
        }

        /// <summary>
        /// XOR is order-insensitive, so two areas with TopLeft and TopRight swapped hash the same
        /// while comparing unequal. That is allowed, because only equal values are required to
        /// share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return TopLeft.GetHashCode() ^ TopRight.GetHashCode() ^ BottomLeft.GetHashCode();
        }
    }
}
