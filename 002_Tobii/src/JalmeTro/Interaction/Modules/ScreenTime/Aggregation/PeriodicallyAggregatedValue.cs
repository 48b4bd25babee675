using System;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.JalmeTro.Interaction.Modules.ScreenTime.Aggregation
{
	/// <summary>
	/// Collection of aggregated values captured in periodic blocks.
	///
	/// The periodicity of the aggregated values is important to understand. At all times
	/// the *current* aggregated value will have been aggregated since the beginning of
	/// the periodic block. After this periodic block completes the ValueOrPendingValue
	/// property is used by default. The reason for this is that the aggregation by
	/// default covers half of the periodic block.
	///
	/// An example is best to illustrate this, here we use a span of 10 minutes.
	///
	/// [0 ... 10 ...  20  ] : [Last] PendingValue = null Value = null
	///                      : [Max ]
	///                      : [Avg ]
	///                      : [Min ]
	/// [  A  ]              : [Last] PendingValue = Value(A),      Value = null
	///        [NoValue]     : [Max ]
	///        [NoValue]     : [Avg ]
	///        [NoValue]     : [Min ]
	/// [  B  ]              : [Last] PendingValue = Value(B),      Value = null
	///        [  C  ]       : [Max ] PendingValue = Max(C, D),     Value = null
	///        [  D  ]       : [Avg ] PendingValue = Avg(C, D),     Value = null
	///        [NoValue]     : [Min ]
	/// [  E  ]              : [Last] PendingValue = Value(E),      Value = null
	///        [     F     ] : [Max ] PendingValue = Max(C, D, F),  Value = null
	///        [     G     ] : [Avg ] PendingValue = Avg(C, D, F),  Value = null
	///        [     H     ] : [Min ] PendingValue = Min(H),        Value = null
	/// [  H  ]              : [Last] PendingValue = Value(H),      Value = Value(A)
	///        [I]           : [Max ] PendingValue = Max(I),        Value = Max(C, D, F)
	///        [J]           : [Avg ] PendingValue = Avg(I),        Value = Avg(C, D, F)
	///        [K]           : [Min ] PendingValue = Min(K),        Value = Min(H)
	/// [  K  ]              : [Last] PendingValue = Value(K),      Value = Value(E)
	///        [     L     ] : [Max ] PendingValue = Max(I,L),      Value = Max(C, D, F)
	///        [     M     ] : [Avg ] PendingValue = Avg(I,L),      Value = Avg(C, D, F)
	///        [     N     ] : [Min ] PendingValue = Min(K),        Value = Min(H)
	///
	///
	/// A-N are submitted values into the aggregators.
	///
	/// PendingValue is the current value for the periodic block in question, as we pass
	/// the 10 minute mark, and the next block starts, when the next value is added it is
	/// added to the new block. However if no values are added then the PendingValue
	/// property will continue to return results based on the older block. This is the
	/// same as sticking with the last value present (Gaze/Face detection eg).
	///
	/// Value is the value for the "old" periodic block, after this moment has passed. So
	/// for example the value at the 10 minute mark (second [.]) is aggregated over the
	/// first 10 minutes and will be updated in length at each new value until the new
	/// block starts.
	///
	/// In other words, at any point in time the PendingValue property will give an
	///  aggregated value over the last 10 minutes. And the Value property an aggregate
	/// value of the previous block, always 10 mintues long. The primarily used property is
	/// the ValueOrPendingValue property as it will give the above mentioned behaviour, which
	/// is most useful for things like Gaze/Face detection.
	/// </summary>
	public sealed class PeriodicallyAggregatedValue
	{
		private readonly IAggregatedValue _aggregatedValue;

		private readonly Periodic _periodic;

		private double _value;
		private bool   _expired;

		public PeriodicallyAggregatedValue(IAggregatedValue aggregatedValue, TimeSpan period,
			ITimeProvider timeProvider)
		{
			// Null is reported with NullReferenceException, not ArgumentNullException.
			_aggregatedValue = aggregatedValue ??
			                   throw new NullReferenceException("aggregatedValue cannot be null");

			_periodic = new Periodic(timeProvider, period);

			// Starts with no previous block value and an empty aggregation.
			Reset();
		}

		/// <summary>
		/// The reference time used for the current aggregation.
		/// </summary>
		public DateTime LocalReferenceTime => _periodic.LocalReferenceTime;

		/// <summary>
		/// The reference time used for the current aggregation, converted to UTC time.
		/// </summary>
		public DateTime UtcReferenceTime => _periodic.UtcReferenceTime;

		/// <summary>
		/// Returns true if any aggregated values has been submitted for the current period.
		/// </summary>
		public bool HasPendingValue(DateTime time)
		{
			// Reading can roll the block: with reset true a new block starts empty and the
			// previous value becomes NaN.
			PeriodicReset(time, true);

			return _aggregatedValue.HasValue;
		}

		/// <summary>
		/// Returns true if any value has been aggregated up to and including current periodic block.
		/// </summary>
		public bool HasValue(DateTime time)
		{
			PeriodicReset(time, true);

			return !Double.IsNaN(_value);
		}

		/// <summary>
		/// Add the specified value to be included in the aggregation. The submit is actually the
		/// value for the specifed time (now)
		///
		/// Note: NaN values will be ignored and an attempt to add NaN
		/// will have no effect on the result.
		/// </summary>
		/// <param name="value">value to include in the result.</param>
		/// <returns>
		/// True if this call started a new periodic block, whether or not the value was accepted.
		/// </returns>
		public bool Add(double value)
		{
			return Add(value, _periodic.TimeProvider.UtcNow);
		}

		/// <summary>
		/// Add the specified value to be included in the aggregation for a specific time- the
		/// ignored time will always be at least the provided time, possibly later in case
		/// the timeProvider returned a later time, or if chaning periodicity caused time
		/// travelling (which won't happen under normal circumstances).
		///
		/// Note: NaN values will be ignored and an attempt to add NaN
		/// will have no effect on the result.
		/// </summary>
		/// <param name="value">value to include in the aggregation</param>
		/// <param name="time">time with which to aggregate the value for.</param>
		/// <returns>
		/// True if this call started a new periodic block, whether or not the value was accepted.
		/// </returns>
		public bool Add(double value, DateTime time)
		{
			// Adding with reset false carries the finished block's aggregate into _value before
			// the new value is added.
			var overflow = PeriodicReset(time, false);

			if (_aggregatedValue.Add(value))
			{
				// Any accepted value clears the expired flag, so the next rollover can report
				// expiry again.
				_expired = false;
			}

			// Returns whether a new block started, not whether the value was accepted.
			return overflow;
		}

		/// <summary>
		/// The current value for the current periodic block. Will return NaN if a new periodic block
		/// has been started and no value has yet been submitted for the periodic block since start.
		///
		/// See class description for more information.
		/// </summary>
		public double PendingValue => GetPendingValue(_periodic.TimeProvider.UtcNow);

		/// <summary>
		/// The value passed aggregated from the previous periodic block onto the current. Before a new
		/// complete periodic block has passed this value will be NaN.
		///
		/// See class description for more information.
		/// </summary>
		public double Value => GetValue(_periodic.TimeProvider.UtcNow);

		/// <summary>
		/// The current value for the current periodic block.
		///
		/// Given time should match approximately the time the PeriodicAggregatedValue instance
		/// was created at.
		///
		/// Will return NaN if a new periodic block has been started and no value has yet been
		/// submitted for the periodic block since start.
		///
		/// See class description for more information.
		/// </summary>
		/// <param name="time">UTC Time value to be used for calculations.</param>
		public double GetPendingValue(DateTime time)
		{
			// Rolling over here with reset true discards the previous block, so reads after a
			// block boundary lose Value unless an Add rolled it first.
			PeriodicReset(time, true);

			return _aggregatedValue.Value;
		}

		/// <summary>
		/// The value passed aggregated from the previous periodic block onto the current. Before a new
		/// complete periodic block has passed this value will be NaN.
		/// </summary>
		/// <param name="time">UTC Time value to be used for calculations.</param>
		/// <returns>
		/// The value passed aggregated from the previous periodic block onto the current, NaN if
		/// not yet available.
		/// </returns>
		public double GetValue(DateTime time)
		{
			PeriodicReset(time, false);

			return _value;
		}

		/// <summary>
		/// Returns either the value PendingValue or Value depending on which value is defined. As noted in the
		/// PeriodicallyAggregatedValue general description, PendingValue is preferred in the short term. This
		/// combined property is the preferred property to use, most of the time.
		/// </summary>
		/// <returns>PendingValue or Value or NaN if both values are NaN.</returns>
		public double PendingValueOrValue => GetPendingValueOrValue(_periodic.TimeProvider.UtcNow);

		/// <summary>
		/// Returns either the value Value or PendingValue depending on which value is defined. This is opposite
		/// of PendingValueOrValue since only in the first moments after aggregation some values may not
		/// have been passed from PendingValue to Value.
		/// </summary>
		/// <returns>Value or PendingValue or NaN if both values are NaN.</returns>
		public double ValueOrPendingValue => GetValueOrPendingValue(_periodic.TimeProvider.UtcNow);

		/// <summary>
		/// Returns either the value PendingValue or Value depending on which value is defined. As noted in the
		/// PeriodicallyAggregatedValue general description, PendingValue is preferred in the short term. This
		/// combined property is the preferred property to use, most of the time.
		///
		/// </summary>
		/// <param name="time">UTC Time value to be used for calculations.</param>
		/// <returns>PendingValue or Value or NaN if both values are NaN.</returns>
		public double GetPendingValueOrValue(DateTime time)
		{
			// Pending data for the current block is preferred over the completed block.
			if (!HasPendingValue(time))
			{
				return GetValue(time);
			}
			else
			{
				return GetPendingValue(time);
			}
		}

		/// <summary>
		/// Returns either the value Value or PendingValue depending on which value is defined. This is opposite
		/// of PendingValueOrValue since only in the first moments after aggregation some values may not
		/// have been passed from PendingValue to Value.
		/// </summary>
		/// <param name="time">UTC Time value to be used for calculations.</param>
		/// <returns>Value or PendingValue or NaN if both values are NaN.</returns>
		public double GetValueOrPendingValue(DateTime time)
		{
			// The completed block is preferred; pending data is used only until one exists.
			if (!HasValue(time))
			{
				return GetPendingValue(time);
			}
			else
			{
				return GetValue(time);
			}
		}

		public void Reset()
		{
			ResetTo(Double.NaN);
		}

		/// <summary>
		/// Convenience property that check whether the aggregetion has a value and that
		/// another aggregation has not yet started after the first periodic reset.
		///
		/// Only the first time a value is present below the periodic block an expired
		/// value will be returned.
		/// </summary>
		public bool HasExpired => CheckHasExpired(_periodic.TimeProvider.UtcNow);

		/// <summary>
		/// Convenience method that check whether the aggregetion has a value and that
		/// another aggregation has not yet started after the first periodic reset.
		///
		/// Only the first time a value is present below the periodic block given by
		/// time an expired value will be returned.
		/// </summary>
		/// <param name="time">Time to check prior to getting value.</param>
		/// <returns>true if a value is available.</returns>
		public bool CheckHasExpired(DateTime time)
		{
			// Once expiry has been reported, later checks return false until a new value is added.
			if (_expired)
			{
				return false;
			}

			// This rollover keeps the aggregate as Value, so checking expiry does not discard
			// data.
			return PeriodicReset(time, false) && _expired;
		}

		/// <summary>
		/// Changes the periodicity to the new value causing a reset of the
		/// internal states.
		/// </summary>
		/// <param name="period">New periodicity to replace.</param>
		public void ChangePeriodicity(TimeSpan period)
		{
			_periodic.ChangePeriodicity(period);
			// Resets even when the period is unchanged, clearing both the current and previous
			// block values.
			Reset();
		}

		/// <summary>
		/// Resets the values back to the specified value.
		/// </summary>
		/// <param name="value">Value to reset aggregated values to.</param>
		private void ResetTo(double value)
		{
			_value = value;
			// The aggregator is reset too, so PendingValue is NaN until the next Add.
			_aggregatedValue.Reset();
		}

		/// <summary>
		/// Resets the current values if a new periodic block has been made
		/// under the supplied time. Otherwise stays unchanged.
		///
		/// If no periodic block if started yet new DateTime.UtcNow is used for
		/// time and then PeriodicReset(time) is called again internally to calculate
		/// new periodic block.
		/// </summary>
		/// <param name="utcTime">The time of the validity of the periodic block, must be UTC kind.</param>
		/// <param name="reset">If true the new periodic block starts fresh, otherwise new periodic block inherits last value.</param>
		/// <returns>If a new periodic block has started.</returns>
		private bool PeriodicReset(DateTime utcTime, bool reset)
		{
			// Check also moves the reference time forward, so only the first caller after a
			// boundary sees true and rolls the values.
			if (!_periodic.Check(utcTime))
			{
				return false;
			}

			// Example: for Max with values 3 and 7, reset false keeps 7 as Value and reset true
			// makes Value NaN.
			var value = reset ? Double.NaN : _aggregatedValue.Value;
			ResetTo(value);
			// Set on every rollover, even if the block had no values.
			_expired = true;

			return true;
		}
	}
}
