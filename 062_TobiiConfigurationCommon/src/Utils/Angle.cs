using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Tobii.Configuration.Common.Utils
{
    /// <summary>
    ///     Class to help with conversion between angles and radians.
    /// </summary>
    public class Angle
    {
        /// <summary>
        /// Tolerance in radians for Equals, about 0.000057 degrees.
        /// </summary>
        private const double Epsilon = 1e-6;
        private readonly double _radians;

        /// <summary>
        ///     Constructor
        /// </summary>
        private Angle(double radians)
        {
            // Only the factories reach this, so callers must say whether they pass degrees or
            // radians.
            _radians = radians;
        }

        /// <summary>
        ///     Creates an instace with no angle.
        /// </summary>
        public static Angle Zero => new(0);

        /// <summary>
        ///     Get the current angle in degrees.
        /// </summary>
        public double AsDegrees => RadiansToDegrees(_radians);

        /// <summary>
        ///     Get the current angle in radians.
        /// </summary>
        public double AsRadians => _radians;

        /// <summary>
        ///     Sets the current angle with the desired amount of degrees.
        /// </summary>
        public static Angle FromDegrees(double degrees)
        {
            return new Angle(DegreesToRadians(degrees));
        }

        /// <summary>
        ///     Sets the current angle with the desired amount of radians.
        /// </summary>
        public static Angle FromRadians(double radians)
        {
            return new Angle(radians);
        }

        /// <summary>
        /// Two nulls compare equal; null against any instance compares unequal.
        /// </summary>
        public static bool operator ==(Angle angle1, Angle angle2)
        {
            if (ReferenceEquals(angle1, angle2))
            {
                return true;
            }

            return angle1 is not null && angle1.Equals(angle2);
        }

        public static bool operator !=(Angle angle1, Angle angle2)
        {
            return !(angle1 == angle2);
        }

        public override bool Equals(object obj)
        {
            var angle = obj as Angle;
            if (angle is null)
            {
                return false;
            }

            // Equality is within Epsilon rather than exact, so rounding from degree conversion
            // still matches.
            return Math.Abs(angle._radians - _radians) < Epsilon;
        }

        public override int GetHashCode()
        {
            // Equals matches within Epsilon, so all instances share one hash code.
            return 0;
        }

        public override string ToString()
        {
            // Output is in degrees and formatted with the current culture, so the decimal
            // separator varies by locale.
            return AsDegrees.ToString(CultureInfo.CurrentCulture);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static double RadiansToDegrees(double radians)
        {
            return (radians / (2 * Math.PI)) * 360;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static double DegreesToRadians(double degrees)
        {
            // Example: 90 / 360 * 2 * π = π / 2, about 1.5708 radians.
            return (degrees / 360) * 2 * Math.PI;
        }
    }
}
