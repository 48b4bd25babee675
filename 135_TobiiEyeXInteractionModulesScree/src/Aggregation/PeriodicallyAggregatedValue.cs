/*
 * Wraps an aggregator so that its result rolls over at each period boundary tracked by a Periodic.
 * Samples build up in the aggregator as the pending value. The first call whose time lands in a
 * new period decides what happens to the previous period's result: Add, GetValue and
 * CheckHasExpired publish the pending result as Value, while HasValue, HasPendingValue and
 * GetPendingValue set both values to NaN. In both cases the aggregator is emptied afterwards.
 */
using System;

using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.ScreenTime.Aggregation
{
    public sealed class PeriodicallyAggregatedValue
    {
        private readonly IAggregatedValue _aggregatedValue;
        private readonly Periodic _periodic;
        private double _value;
        private bool _expired;

        public PeriodicallyAggregatedValue (IAggregatedValue aggregatedValue, TimeSpan period, ITimeProvider timeProvider)
        {
            _aggregatedValue = aggregatedValue ?? throw new NullReferenceException ("aggregatedValue cannot be null");
            _periodic = new Periodic (timeProvider, period);
            // _value starts as NaN, so HasValue is false until a period that had samples has
            // closed.
            Reset ();
        }

        public DateTime LocalReferenceTime => _periodic.LocalReferenceTime;

        public DateTime UtcReferenceTime => _periodic.UtcReferenceTime;

        public bool HasPendingValue (DateTime time)
        {
            PeriodicReset (time, true);
            return _aggregatedValue.HasValue;
        }

        public bool HasValue (DateTime time)
        {
            PeriodicReset (time, true);
            return !double.IsNaN (_value);
        }

        public bool Add (double value) => Add (value, _periodic.TimeProvider.UtcNow);

        public bool Add (double value, DateTime time)
        {
            var result = PeriodicReset (time, false);
            if (_aggregatedValue.Add (value))
            {
                _expired = false;
            }
            return result;
        }

        public double PendingValue => GetPendingValue (_periodic.TimeProvider.UtcNow);

        public double Value => GetValue (_periodic.TimeProvider.UtcNow);

        public double GetPendingValue (DateTime time)
        {
            PeriodicReset (time, true);
            return _aggregatedValue.Value;
        }

        public double GetValue (DateTime time)
        {
            PeriodicReset (time, false);
            return _value;
        }

        public double PendingValueOrValue => GetPendingValueOrValue (_periodic.TimeProvider.UtcNow);

        public double ValueOrPendingValue => GetValueOrPendingValue (_periodic.TimeProvider.UtcNow);

        public double GetPendingValueOrValue (DateTime time)
        {
            // HasPendingValue runs first, so if this call is the one that crosses a boundary, the
            // previous result is discarded rather than published, and both branches then return
            // NaN. GetValueOrPendingValue behaves the same way through HasValue.
            if (!HasPendingValue (time)) return GetValue (time);

            return GetPendingValue (time);
        }

        public double GetValueOrPendingValue (DateTime time)
        {
            if (!HasValue (time)) return GetPendingValue (time);

            return GetValue (time);
        }

        public void Reset () => ResetTo (double.NaN);

        public bool HasExpired => CheckHasExpired (_periodic.TimeProvider.UtcNow);

        /// <summary>
        /// Returns true only from the call that itself crosses a boundary while _expired is false.
        /// Once _expired is set, further checks return false without testing the boundary, until
        /// Add accepts a sample.
        /// </summary>
        public bool CheckHasExpired (DateTime time)
        {
            if (_expired) return false;

            return PeriodicReset (time, false) ? _expired : false;
        }

        public void ChangePeriodicity (TimeSpan period)
        {
            _periodic.ChangePeriodicity (period);
            Reset ();
        }

        private void ResetTo (double value)
        {
            _value = value;
            _aggregatedValue.Reset ();
        }

        /// <returns>true if periodic boundary has been crossed, false otherwise</returns>
        private bool PeriodicReset (DateTime utcTime, bool reset)
        {
            if (!_periodic.Check (utcTime)) return false;

            var newValue = reset ? double.NaN : _aggregatedValue.Value;
            ResetTo (newValue);
            _expired = true;
            return true;
        }
    }
}
