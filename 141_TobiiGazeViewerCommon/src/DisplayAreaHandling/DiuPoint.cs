using System;
using System.Globalization;
using System.Windows;

namespace Tobii.GazeViewer.Common.DisplayAreaHandling
{
    /// <summary>
    /// This class represents a point in the coordinate span system DIU. It takes X and Y value as parameters
    /// </summary>
    public class DiuPoint
    {
        /// <summary>
        /// DiuPoint constructor
        /// </summary>
        public DiuPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// DiuPoint at the coordinates of a System.Windows.Point
        /// </summary>
        public DiuPoint(Point point)
            : this(point.X, point.Y)
        {
        }

        /// <summary>
        /// Holds the x value for the point
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Holds the y value for the point
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Checks if two points are equal to each other
        /// </summary>
        /// <param name="point1">The first DIUPoint object</param>
        /// <param name="point2">The second DIUPoint object</param>
        public static bool operator ==(DiuPoint point1, DiuPoint point2)
        {
            // A null left operand is equal only to null, so null == null is true here and
            // null != null is false.
            return ReferenceEquals(point1, null) ? ReferenceEquals(point2, null) : point1.Equals(point2);
        }

        /// <summary>
        /// Checks if two points are not equal to each other
        /// </summary>
        /// <param name="point1">The first DIUPoint object</param>
        /// <param name="point2">The second DIUPoint object</param>
        public static bool operator !=(DiuPoint point1, DiuPoint point2)
        {
            return !(point1 == point2);
        }

        /// <summary>
        /// Negates the points coordinates, e.g. (1,1) -> (-1,-1)
        /// </summary>
        /// <param name="point">The DIU point</param>
        public static DiuPoint operator -(DiuPoint point)
        {
            // A null point throws.
            return new DiuPoint(-point.X, -point.Y);
        }

        /// <summary>
        /// Negates the points coordinates, e.g. (1,1) -> (-1,-1)
        /// </summary>
        public DiuPoint Negate()
        {
            return -this;
        }

        public override bool Equals(object obj)
        {
            var other = obj as DiuPoint;
            return !ReferenceEquals(other, null) && Equals(other);
        }

        public bool Equals(DiuPoint pointToCompare)
        {
            if (ReferenceEquals(pointToCompare, null))
            {
                return false;
            }
            // Exact comparison with no tolerance. double.Equals treats NaN as equal to NaN.
            if (X.Equals(pointToCompare.X))
            {
                return Y.Equals(pointToCompare.Y);
            }
            return false;
        }

        /// <summary>
        /// (1, 2) and (2, 1) share a hash. Equal points always share one.
        /// </summary>
        public override int GetHashCode()
        {
            //http://en.wikipedia.org/wiki/Bitwise_operation#XOR
            return X.GetHashCode() ^ Y.GetHashCode();
        }

        /// <summary>
        /// Returns a System.Windows.Point
        /// </summary>
        public Point ToPoint()
        {
            return new Point(X, Y);
        }

        public override string ToString()
        {
            // Invariant culture with ';' as separator, e.g. "1.5;2".
            return string.Format(CultureInfo.InvariantCulture, "{0};{1}", X, Y);
        }
    }
}
