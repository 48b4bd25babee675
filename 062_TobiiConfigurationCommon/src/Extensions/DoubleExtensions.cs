using System;

namespace Tobii.Configuration.Common.Extensions
{
	public static class DoubleExtensions
	{
		/// <summary>
		/// We consider value zero when it is within this tolerance.
		/// </summary>
		private const double DefaultTolerance = 0.00001;

		/// <summary>
		/// Check if is close to zero using default tolerance.
		/// </summary>
		public static bool IsCloseToZero(this double value)
		{
			return IsCloseToZero(value, DefaultTolerance);
		}

		/// <summary>
		/// Check if is close to zero using given tolerance. So if the value is in range of
		/// <paramref name="tolerance"/> from zero, returns true.
		/// </summary>
		public static bool IsCloseToZero(this double value, double tolerance)
		{
			return IsCloseTo(value, 0.0, tolerance);
		}

		/// <summary>
		/// Check if is close to other value.
		/// </summary>
		public static bool IsCloseTo(this double value, double otherValue)
		{
			return IsCloseTo(value, otherValue, DefaultTolerance);
		}

		/// <summary>
		/// Check if is close to other value. So if the value is in range of
		/// <paramref name="tolerance"/> from <paramref name="otherValue"/>, returns true.
		/// </summary>
		public static bool IsCloseTo(this double value, double otherValue, double tolerance)
		{
			// The bound is inclusive. With the default 0.00001, 0.000005 counts as zero and
			// 0.00002 does not. A NaN operand, or two equal infinities, gives NaN here and so
			// false.
			return Math.Abs(value - otherValue) <= tolerance;
		}

		/// <summary>
		/// Convert to single precision.
		/// </summary>
		public static float ToSingle(this double value)
		{
			// Values outside the float range become positive or negative infinity. Others round to
			// the nearest float.
			return Convert.ToSingle(value);
		}
	}
}
