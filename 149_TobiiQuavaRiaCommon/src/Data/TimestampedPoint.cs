/*
 * An immutable screen point paired with an unsigned timestamp, with value equality over both
 * parts.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Windows;

namespace Tobii.QuavaRia.Common.Data
{
    [DataContract(Namespace = "")]
    public class TimestampedPoint
    {
        [DataMember] private readonly Point _point;
        [DataMember] private readonly ulong _timestamp;

        public TimestampedPoint(double x, double y, ulong timestamp)
        {
            _point = new Point(x, y);
            _timestamp = timestamp;
        }

        public TimestampedPoint(Point point, ulong timestamp)
        {
            _point = point;
            _timestamp = timestamp;
        }

        public Point Point
        {
            get { return _point; }
        }

        public double X
        {
            get { return _point.X; }
        }

        public double Y
        {
            get { return _point.Y; }
        }

        public ulong Timestamp
        {
            get { return _timestamp; }
        }

        /// <summary>
        /// Equal only when the other object is a TimestampedPoint with the same coordinates and
        /// timestamp; null or any other type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            TimestampedPoint item = obj as TimestampedPoint;
            if (item != null)
            {
                return _point.Equals(item._point) && _timestamp.Equals(item._timestamp);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // XOR of both hashes, so equal instances always hash equal.
            return _point.GetHashCode() ^ _timestamp.GetHashCode();
        }

        public override string ToString()
        {
            // Invariant culture keeps the text the same on every machine, e.g. point (3, 4) at
            // timestamp 100 gives "3,4 @100".
            return String.Format(CultureInfo.InvariantCulture, "{0} @{1}", _point, _timestamp);
        }
    }
}
