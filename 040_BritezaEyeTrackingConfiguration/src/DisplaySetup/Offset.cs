#region Imports

using System;
using Briteza.EyeTracking.Core.Utils.Extensions;

#endregion

namespace Briteza.EyeTracking.Configuration.DisplaySetup
{
    /// <summary>
    /// Defines a simple way to carry offset information.
    /// </summary>
    public struct Offset : IEquatable<Offset>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Offset"/> class.
        /// </summary>
        /// <param name="x">The horizontal offset.</param>
        /// <param name="y">The vertical offset.</param>
        /// <param name="z">The depth offset.</param>
        public Offset(
            double x = 0,
            double y = 0,
            double z = 0)
        {
            // Every component defaults to zero, so new Offset() and default(Offset) are equal: no
            // displacement on any axis. This is the value Apply uses when no offset is given.
            this.X = x;
            this.Y = y;
            this.Z = z;
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the horizontal offset.
        /// </summary>
        /// <value>
        /// The horizontal offset.
        /// </value>
        public double X { get; }

        /// <summary>
        /// Gets the vertical offset.
        /// </summary>
        /// <value>
        /// The vertical offset.
        /// </value>
        public double Y { get; }

        /// <summary>
        /// Gets the depth offset.
        /// </summary>
        /// <value>
        /// The depth offset.
        /// </value>
        public double Z { get; }
        #endregion Properties

        #region Operators

        /// <summary>
        /// Checks whether two <see cref="Offset"/> instances are equal.
        /// </summary>
        /// <param name="left">The left offset.</param>
        /// <param name="right">The right offset.</param>
        /// <returns><c>true</c> if they are equal, false otherwise.</returns>
        public static bool operator ==(Offset left, Offset right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Checks whether two <see cref="Offset"/> instances are not equal.
        /// </summary>
        /// <param name="left">The left offset.</param>
        /// <param name="right">The right offset.</param>
        /// <returns><c>true</c> if they are not equal, false otherwise.</returns>
        public static bool operator !=(Offset left, Offset right)
        {
            return !(left == right);
        }
        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="T:System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // A null argument is never equal to an Offset, and neither is any object of another
            // type.
            if (obj is null)
            {
                return false;
            }
            return obj is Offset offset && Equals(offset);
        }

        /// <summary>
        /// Indicates whether the current <see cref="Offset"/> is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// <c>true</c> if the current object is equal to the other parameter; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(Offset other)
        {
            // Components are compared as exact doubles. Offsets computed along different paths,
            // such as 0.1 + 0.2 versus 0.3, compare unequal. A NaN component makes an offset
            // unequal to itself.
            return X == other.X && Y == other.Y && Z == other.Z;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        ///   The hash codes of 'X', 'Y' and 'Z' combined by multiplying with a prime and xor-ing.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Runs unchecked so multiplying by the prime 397 wraps on overflow instead of
                // throwing. The X, Y, Z order matters, so (1, 2, 0) and (2, 1, 0) generally hash
                // differently.
                var hashCode = X.GetHashCode();
                hashCode = (hashCode * 397) ^ Y.GetHashCode();
                return (hashCode * 397) ^ Z.GetHashCode();
            }
        }
        #endregion Operators

        #region Methods

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return this.ToJson();
        }
        #endregion Methods
    }
}
