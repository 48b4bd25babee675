/*
 * A mutable 3D float vector with value equality, arithmetic operators that return new instances,
 * and a 12-byte binary form (X, Y, Z floats) used by the landmark serialization.
 */
using System;
using System.IO;

namespace Tobii.AvatarCommunication.Utilities
{
    public class Vector3Df
    {
        public float X { get; set; }

        public float Y { get; set; }

        public float Z { get; set; }

        public double Magnitude
        {
            get
            {
                // Squares are computed in float and then widened to double for the square root.
                return Math.Sqrt(X * X + Y * Y + Z * Z);
            }
        }

        public double MagnitudeSquare
        {
            get
            {
                return X * X + Y * Y + Z * Z;
            }
        }

        public Vector3Df()
        {
        }

        public Vector3Df(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Comparison is exact float equality, so vectors containing NaN are never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            Vector3Df that = obj as Vector3Df;
            if (that == null)
            {
                return false;
            }
            return X == that.X && Y == that.Y && Z == that.Z;
        }

        public bool Equals(Vector3Df that)
        {
            if (that == null)
            {
                return false;
            }
            return X == that.X && Y == that.Y && Z == that.Z;
        }

        public override int GetHashCode()
        {
            // This truncates to int, so (1, 2, 3) gives 113 + 26 + 3 = 142. Equal vectors always
            // hash alike.
            return (int)(X * 113 + Y * 13 + Z);
        }

        /// <summary>
        /// Two nulls compare equal and a single null compares unequal, without calling members on
        /// null.
        /// </summary>
        public static bool operator ==(Vector3Df one, Vector3Df two)
        {
            if (ReferenceEquals(one, two))
            {
                return true;
            }

            if (((object)one == null) && ((object)two == null))
            {
                return true;
            }

            if (((object)one == null) || ((object)two == null))
            {
                return false;
            }

            return one.X == two.X && one.Y == two.Y && one.Z == two.Z;
        }

        /// <summary>
        /// This mirrors ==, returning its negation in every case.
        /// </summary>
        public static bool operator !=(Vector3Df one, Vector3Df two)
        {
            if (ReferenceEquals(one, two))
            {
                return false;
            }

            if (((object)one == null) && ((object)two == null))
            {
                return false;
            }

            if (((object)one == null) || ((object)two == null))
            {
                return true;
            }
            return !(one.X == two.X && one.Y == two.Y && one.Z == two.Z);
        }

        public static Vector3Df operator +(Vector3Df one, Vector3Df two)
        {
            return new Vector3Df(one.X + two.X, one.Y + two.Y, one.Z + two.Z);
        }

        public static Vector3Df operator -(Vector3Df one, Vector3Df two)
        {
            return new Vector3Df(one.X - two.X, one.Y - two.Y, one.Z - two.Z);
        }

        public static Vector3Df operator *(Vector3Df one, int mul)
        {
            return new Vector3Df(one.X * mul, one.Y * mul, one.Z * mul);
        }

        /// <summary>
        /// The int divisor is promoted to float, so dividing by zero gives infinity or NaN rather
        /// than an exception.
        /// </summary>
        public static Vector3Df operator /(Vector3Df one, int div)
        {
            return new Vector3Df(one.X / div, one.Y / div, one.Z / div);
        }

        public static Vector3Df operator *(Vector3Df one, float mul)
        {
            return new Vector3Df(one.X * mul, one.Y * mul, one.Z * mul);
        }

        public static Vector3Df operator /(Vector3Df one, float div)
        {
            return new Vector3Df(one.X / div, one.Y / div, one.Z / div);
        }

        /// <summary>
        /// The double overloads compute in double and narrow each component back to float.
        /// </summary>
        public static Vector3Df operator *(Vector3Df one, double mul)
        {
            return new Vector3Df((float)(one.X * mul), (float)(one.Y * mul), (float)(one.Z * mul));
        }

        public static Vector3Df operator /(Vector3Df one, double div)
        {
            return new Vector3Df((float)(one.X / div), (float)(one.Y / div), (float)(one.Z / div));
        }
        public override string ToString()
        {
            // With "#.00", values between -1 and 1 drop the leading zero, so 0.5 prints as ".50".
            return string.Format("({0:#.00},{1:#.00},{2:#.00})", X, Y, Z);
        }

        public Vector3Df WriteTo(Stream stream)
        {
            stream.Write(X);
            stream.Write(Y);
            stream.Write(Z);
            return this;
        }

        /// <summary>
        /// This reads the same 12 bytes WriteTo writes and returns this for chaining.
        /// </summary>
        public Vector3Df ReadFrom(Stream stream)
        {
            X = stream.ReadFloat();
            Y = stream.ReadFloat();
            Z = stream.ReadFloat();
            return this;
        }
    }
}
