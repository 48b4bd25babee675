namespace Tobii.Tech.NETCommon.Mathematics
{
    using System;
    using System.Windows;

    /// <summary>
    /// A two-dimensional vector of doubles, also used for points in screen and millimetre space.
    /// </summary>
    public struct Vector2 : IEquatable<Vector2>
    {
        public double X;
        public double Y;

        public static readonly Vector2 Zero = new Vector2(0.0, 0.0);
        public static readonly Vector2 One = new Vector2(1.0, 1.0);

        public Vector2(double x, double y)
        {
            X = x;
            Y = y;
        }

        public Vector2(double value) : this(value, value)
        {
        }

        public Vector2(Point point) : this(point.X, point.Y)
        {
        }

        public double Length()
        {
            return Math.Sqrt(LengthSquared());
        }

        public double LengthSquared()
        {
            return X * X + Y * Y;
        }

        /// <summary>
        /// Scales this vector to length 1. A zero vector has no direction and becomes (NaN, NaN),
        /// so callers check the length first.
        /// </summary>
        public void Normalize()
        {
            var inverseLength = 1.0 / Length();
            X *= inverseLength;
            Y *= inverseLength;
        }

        /// <summary>
        /// Direction in radians measured from the positive X axis towards positive Y, in -π..π.
        /// </summary>
        public double Angle()
        {
            return Math.Atan2(Y, X);
        }

        /// <summary>
        /// Converts both components from radians to degrees.
        /// </summary>
        public Vector2 ToDegrees()
        {
            const double degreesPerRadian = 180.0 / Math.PI;
            return new Vector2(X * degreesPerRadian, Y * degreesPerRadian);
        }

        public static double Distance(Vector2 value1, Vector2 value2)
        {
            return Math.Sqrt(DistanceSquared(value1, value2));
        }

        public static double DistanceSquared(Vector2 value1, Vector2 value2)
        {
            return (value1 - value2).LengthSquared();
        }

        public static double Dot(Vector2 value1, Vector2 value2)
        {
            return value1.X * value2.X + value1.Y * value2.Y;
        }

        public static Vector2 Subtract(Vector2 value1, Vector2 value2)
        {
            return value1 - value2;
        }

        /// <summary>
        /// Linear interpolation per component that returns exactly <paramref name="b"/> at t = 1.
        /// </summary>
        public static Vector2 LerpPrecise(ref Vector2 a, ref Vector2 b, double t)
        {
            return new Vector2(MathHelper.LerpPrecise(a.X, b.X, t), MathHelper.LerpPrecise(a.Y, b.Y, t));
        }

        public static Vector2 operator +(Vector2 value1, Vector2 value2)
        {
            return new Vector2(value1.X + value2.X, value1.Y + value2.Y);
        }

        public static Vector2 operator -(Vector2 value1, Vector2 value2)
        {
            return new Vector2(value1.X - value2.X, value1.Y - value2.Y);
        }

        public static Vector2 operator -(Vector2 value)
        {
            return new Vector2(-value.X, -value.Y);
        }

        /// <summary>
        /// Multiplies per component.
        /// </summary>
        public static Vector2 operator *(Vector2 value1, Vector2 value2)
        {
            return new Vector2(value1.X * value2.X, value1.Y * value2.Y);
        }

        public static Vector2 operator *(Vector2 value, double scaleFactor)
        {
            return new Vector2(value.X * scaleFactor, value.Y * scaleFactor);
        }

        public static Vector2 operator *(double scaleFactor, Vector2 value)
        {
            return value * scaleFactor;
        }

        public static Vector2 operator /(Vector2 value, double divider)
        {
            return new Vector2(value.X / divider, value.Y / divider);
        }

        public static bool operator ==(Vector2 value1, Vector2 value2)
        {
            return value1.X == value2.X && value1.Y == value2.Y;
        }

        public static bool operator !=(Vector2 value1, Vector2 value2)
        {
            return !(value1 == value2);
        }

        public static implicit operator Point(Vector2 value)
        {
            return new Point(value.X, value.Y);
        }

        public static implicit operator Vector2(Point point)
        {
            return new Vector2(point);
        }

        public bool Equals(Vector2 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2 other && Equals(other);
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() * 397 ^ Y.GetHashCode();
        }

        public override string ToString()
        {
            return $"{{X:{X} Y:{Y}}}";
        }
    }
}
