using System;

namespace Tobii.JalmeTro.Interaction.Modules.ScreenTime.Aggregation
{
	/// <summary>
	/// Aggregation that always give access to the latest value added.
	///
	/// Note: NaN values are ignored and will be treated as if they were never added.
	/// </summary>
	public sealed class Last : IAggregatedValue
	{
		/// <summary>
		/// Creates a new Last initialized with the specified value. If the initial value
		/// is NaN, the HasValue property becomes false until a value is added that is not NaN.
		/// </summary>
		/// <param name="initialValue">Value to use as the first element's value.</param>
		public Last(double initialValue = Double.NaN)
		{
			// A NaN initial value leaves HasValue false, the same as an empty Last.
			Value = initialValue;
		}

		/// <summary>
		/// Whether or not a value has been added.
		/// </summary>
		public bool HasValue => !Double.IsNaN(Value);

		/// <summary>
		/// Return the last added value.
		/// </summary>
		public double Value { get; private set; }

		/// <summary>
		/// Add a value to replace the current value.
		///
		/// Note: NaN values will be ignored and an attempt to add NaN
		/// will have no effect on the result.
		/// </summary>
		/// <param name="value">Value to store as the latest value.</param>
		/// <returns>
		/// True if the value was added, false if the value is NaN and was rejected.
		/// </returns>
		public bool Add(double value)
		{
			if (Double.IsNaN(value))
			{
				return false;
			}

			// Each non NaN value replaces the previous one; there is no history.
			Value = value;

			return true;
		}

		/// <summary>
		/// Resets this aggregated value to its initial state.
		/// After a call to Reset() this aggregation no longer has HasValue.
		/// </summary>
		public void Reset()
		{
			// NaN doubles as the "no value" marker, so HasValue becomes false.
			Value = Double.NaN;
		}
	}
}
