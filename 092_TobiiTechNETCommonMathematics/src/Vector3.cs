namespace Tobii.Tech.NETCommon.Mathematics
{
    using System;

    /// <summary>
    /// A three-dimensional vector of doubles, used for positions and rotations in millimetre space.
    /// </summary>
    public struct Vector3 : IEquatable<Vector3>
    {
        public double X;
        public double Y;
        public double Z;

        public static readonly Vector3 Zero = new Vector3(0.0, 0.0, 0.0);
        public static readonly Vector3 UnitY = new Vector3(0.0, 1.0, 0.0);
        public static readonly Vector3 UnitZ = new Vector3(0.0, 0.0, 1.0);

        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3(double value) : this(value, value, value)
        {
        }

        public Vector3(Vector2 value, double z) : this(value.X, value.Y, z)
        {
        }

        /// <summary>
        /// The X and Y components.
        /// </summary>
        public Vector2 XY => new Vector2(X, Y);

        public double Length()
        {
            return Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        public static double Distance(Vector3 value1, Vector3 value2)
        {
            return (value1 - value2).Length();
        }

        public static double Dot(Vector3 vector1, Vector3 vector2)
        {
            return vector1.X * vector2.X + vector1.Y * vector2.Y + vector1.Z * vector2.Z;
        }

        public static Vector3 Cross(Vector3 vector1, Vector3 vector2)
        {
            return new Vector3(
                vector1.Y * vector2.Z - vector1.Z * vector2.Y,
                vector1.Z * vector2.X - vector1.X * vector2.Z,
                vector1.X * vector2.Y - vector1.Y * vector2.X);
        }

        public static Vector3 Multiply(Vector3 value, double scaleFactor)
        {
            return value * scaleFactor;
        }

        /// <summary>
        /// The unsigned angle between the two vectors in radians, 0..π.
        /// </summary>
        public static double AngleBetween(Vector3 vector1, Vector3 vector2)
        {
            var cosine = Dot(vector1, vector2) / (vector1.Length() * vector2.Length());
            // Rounding can push the cosine just past ±1 for (anti)parallel vectors.
            return Math.Acos(MathHelper.Clamp(cosine, -1.0, 1.0));
        }

        public static Vector3 Round(Vector3 value, int digits, MidpointRounding mode)
        {
            return new Vector3(Math.Round(value.X, digits, mode), Math.Round(value.Y, digits, mode), Math.Round(value.Z, digits, mode));
        }

        /// <summary>
        /// Treats <paramref name="position"/> as a column vector on the right of the matrix
        /// (result = matrix * (position, 1)), so the rows of the matrix give the result's axes.
        /// </summary>
        public static void TransformRhs(ref Vector3 position, ref Matrix matrix, out Vector3 result)
        {
            var x = matrix.M11 * position.X + matrix.M12 * position.Y + matrix.M13 * position.Z + matrix.M14;
            var y = matrix.M21 * position.X + matrix.M22 * position.Y + matrix.M23 * position.Z + matrix.M24;
            var z = matrix.M31 * position.X + matrix.M32 * position.Y + matrix.M33 * position.Z + matrix.M34;
            result = new Vector3(x, y, z);
        }

        public static Vector3 operator +(Vector3 value1, Vector3 value2)
        {
            return new Vector3(value1.X + value2.X, value1.Y + value2.Y, value1.Z + value2.Z);
        }

        public static Vector3 operator -(Vector3 value1, Vector3 value2)
        {
            return new Vector3(value1.X - value2.X, value1.Y - value2.Y, value1.Z - value2.Z);
        }

        public static Vector3 operator -(Vector3 value)
        {
            return new Vector3(-value.X, -value.Y, -value.Z);
        }

        public static Vector3 operator *(Vector3 value, double scaleFactor)
        {
            return new Vector3(value.X * scaleFactor, value.Y * scaleFactor, value.Z * scaleFactor);
        }

        public static Vector3 operator *(double scaleFactor, Vector3 value)
        {
            return value * scaleFactor;
        }

        public static Vector3 operator /(Vector3 value, double divider)
        {
            return new Vector3(value.X / divider, value.Y / divider, value.Z / divider);
        }

        public static bool operator ==(Vector3 value1, Vector3 value2)
        {
            return value1.X == value2.X && value1.Y == value2.Y && value1.Z == value2.Z;
        }

        public static bool operator !=(Vector3 value1, Vector3 value2)
        {
            return !(value1 == value2);
        }

        public bool Equals(Vector3 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3 other && Equals(other);
        }

        /// <summary>
        /// True when no coordinate differs by more than the tolerance.
        /// </summary>
        public bool Equals(Vector3 other, double tolerance)
        {
            return Math.Abs(X - other.X) <= tolerance && Math.Abs(Y - other.Y) <= tolerance && Math.Abs(Z - other.Z) <= tolerance;
        }

        public override int GetHashCode()
        {
            return (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode();
        }

        public override string ToString()
        {
            return $"{{X:{X} Y:{Y} Z:{Z}}}";
        }
    }
}
