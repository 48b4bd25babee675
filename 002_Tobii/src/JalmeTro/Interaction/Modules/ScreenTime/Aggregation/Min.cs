using System;

namespace Tobii.JalmeTro.Interaction.Modules.ScreenTime.Aggregation
{
	/// <summary>
	/// Aggregation that maintains the lowest value added so far. If no values
	/// have been added then the minimum value becomes NaN.
	///
	/// Note: NaN values are ignored and will be treated as if they were never added.
	/// </summary>
	public sealed class Min : IAggregatedValue
	{
		/// <summary>
		/// Creates a new Min initialized with the specified value. If the initial value
		/// is NaN then the Value property is NaN until a value is added that is not NaN.
		/// </summary>
		/// <param name="initialValue">Value to use as the initial minimum value.</param>
		public Min(double initialValue = Double.NaN)
		{
			Value = initialValue;
		}

		/// <summary>
		/// Whether or not a value has been added.
		/// </summary>
		public bool HasValue => !Double.IsNaN(Value);

		/// <summary>
		/// Return the lowest value added so far, or NaN if no values have been
		/// added yet.
		/// </summary>
		public double Value { get; private set; }

		/// <summary>
		/// Add a value to be compared with current minimum.
		///
		/// Note: NaN values will be ignored and an attempt to add NaN
		/// will have no effect on the result.
		/// </summary>
		/// <param name="value">Value to compare with the current minimum.</param>
		/// <returns>
		/// True if the value was added, false if the value is NaN and was rejected or ignored.
		/// </returns>
		public bool Add(double value)
		{
			if (Double.IsNaN(value))
			{
				return false;
			}

			// The first real value is taken as is, since any comparison with NaN is false and
			// would never replace it.
			if (Double.IsNaN(Value))
			{
				Value = value;
			}
			else if (value < Value)
			{
				// Equal values leave the minimum unchanged.
				Value = value;
			}

			return true;
		}

		/// <summary>
		/// Resets this aggregated value to its initial state.
		///
		/// After a call to Reset() this aggregation no longer has HasValue.
		/// </summary>
		public void Reset()
		{
			// Reset goes back to NaN, not to the constructor's initial value.
			Value = Double.NaN;
		}
	}
}
