using System;

namespace Tobii.JalmeTro.Interaction.Modules.ScreenTime.Aggregation
{
	/// <summary>
	/// Aggregation that maintains an average of all added values. If no values have been added
	/// the average value becomes NaN.
	///
	/// Note: NaN values are ignored and will be treated as if they were never added.
	/// </summary>
	public sealed class Average : IAggregatedValue
	{
		/// <summary>
		/// Creates a new Average with a partial sum of the specified value and value count.
		/// </summary>
		/// <param name="sum">Initial partial sum of what's to be averaged.</param>
		/// <param name="count">Initial number of values submitted.</param>
		/// <exception cref="System.Exception">Thrown if sum is negative, or if count is negative.</exception>
		public Average(double sum = 0.0, long count = 0)
		{
			// Negative sums are rejected, so a negative seed cannot be passed in, although Add
			// still accepts negative values.
			if (sum < 0.0)
			{
				throw new System.Exception("sum must be zero or positive");
			}

			if (count < 0)
			{
				throw new System.Exception("count must be zero or positive");
			}

			Sum = sum;
			Count = count;
		}

		/// <summary>
		/// The average of all added values or NaN if no values have been added.
		/// </summary>
		public double Value
		{
			get
			{
				// With no values the average is NaN rather than zero, which keeps "no data" apart
				// from a real average of zero.
				if (Count <= 0)
				{
					return Double.NaN;
				}

				// Example: sum 90 and count 3 give 30.
				return Sum / Count;
			}
		}

		/// <summary>
		/// Whether or not any values have been added.
		/// </summary>
		public bool HasValue => Count > 0;

		/// <summary>
		/// Resets the number of submitted values to zero.
		/// </summary>
		public void Reset()
		{
			Sum = 0.0;
			Count = 0;
		}

		/// <summary>
		/// Adds the specified value to be included in the average.
		///
		/// Note: NaN values will be ignored and an attempt to add NaN
		/// will have no effect on the result.
		/// </summary>
		/// <param name="value">Value to include in the average.</param>
		/// <returns>true if the value was added, false if rejected or ignored.</returns>
		public bool Add(double value)
		{
			if (Double.IsNaN(value))
			{
				return false;
			}

			// Infinity is accepted and makes the average infinite until Reset.
			Sum += value;
			++Count;

			return true;
		}

		/// <summary>
		/// Current sum of all values added.
		/// </summary>
		private double Sum { get; set; } = 0.0;

		/// <summary>
		/// Number of values added.
		/// </summary>
		private long   Count { get; set; } = 0;
	}
}
