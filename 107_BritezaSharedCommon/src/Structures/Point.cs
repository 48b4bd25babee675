/*
 * Two-component double value type with component-wise arithmetic. As a record struct it compares
 * by value, and its attached PointConverter lets it be read from and written to text such as
 * "0.5,0.25".
 */
using System;
using System.ComponentModel;
using Briteza.Shared.Common.Structures.Serializers;

namespace Briteza.Shared.Common.Structures
{
    /// <summary>
    /// Represents a point in two kinds of coordinates.
    /// </summary>
    /// <remarks>
    /// The coordinates can either absolute (in pixels) or relative (between 0 and 1).
    /// </remarks>
    [TypeConverter(typeof(PointConverter))]
    [Serializable]
    public record struct Point(double X, double Y)
    {
        #region Operator overloads

        /// <summary>
        /// Every binary operator here works per component: left X with right X, and left Y with
        /// right Y.
        /// </summary>
        public static Point operator +(Point left, Point right)
        {
            return new Point(left.X + right.X, left.Y + right.Y);
        }

        /// <summary>
        /// The scalar overload applies the same number to both components, so (1, 2) + 0.5 gives
        /// (1.5, 2.5).
        /// </summary>
        public static Point operator +(Point point, double addend)
        {
            return new Point(point.X + addend, point.Y + addend);
        }

        /// <summary>
        /// The named static methods forward to the operators, giving the same results under method
        /// names.
        /// </summary>
        public static Point Add(Point left, Point right)
        {
            return left + right;
        }

        public static Point Add(Point point, double addend)
        {
            return point + addend;
        }

        public static Point operator -(Point left, Point right)
        {
            var x = left.X - right.X;
            var y = left.Y - right.Y;
            return new Point(x, y);
        }

        public static Point operator -(Point point, double subtrahend)
        {
            return new Point(point.X - subtrahend, point.Y - subtrahend);
        }

        public static Point Subtract(Point left, Point right)
        {
            return left - right;
        }

        public static Point Subtract(Point point, double subtrahend)
        {
            return point - subtrahend;
        }

        /// <summary>
        /// Multiplying two points is element-wise, not a dot product: (2, 3) * (4, 5) gives (8,
        /// 15).
        /// </summary>
        public static Point operator *(Point left, Point right)
        {
            return new Point(left.X * right.X, left.Y * right.Y);
        }

        public static Point operator *(Point point, double factor)
        {
            return new Point(point.X * factor, point.Y * factor);
        }

        public static Point Multiply(Point left, Point right)
        {
            return left * right;
        }

        public static Point Multiply(Point point, double factor)
        {
            return point * factor;
        }

        /// <summary>
        /// Division follows IEEE double rules, so a zero divisor component gives infinity or NaN in
        /// that component instead of throwing.
        /// </summary>
        public static Point operator /(Point left, Point right)
        {
            return new Point(left.X / right.X, left.Y / right.Y);
        }

        public static Point operator /(Point point, double divisor)
        {
            return new Point(point.X / divisor, point.Y / divisor);
        }

        public static Point Divide(Point left, Point right)
        {
            return left / right;
        }

        public static Point Divide(Point point, double divisor)
        {
            return point / divisor;
        }

        #endregion

        public static readonly Point Zero = new Point(0, 0);
    }
}
