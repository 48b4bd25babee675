/*
 * Splits time into fixed-length periods aligned to the provider's local wall-clock time and
 * reports when a new period has begun. The constructor and ChangePeriodicity convert the
 * provider's current UTC time to its local zone, floor it to a multiple of Period, and store the
 * result as LocalReferenceTime. Each Check repeats that floor for a given instant; when the result
 * differs from the stored one, Check stores it and returns true. Instants passed in must have Kind
 * Utc, and periods must be positive.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.ScreenTime.Aggregation
{
    public sealed class Periodic
    {
        public Periodic (ITimeProvider timeProvider, TimeSpan period)
        {
            AssertPeriod (period);

            TimeProvider = timeProvider;
            Period = period;
            LocalReferenceTime = ComputeLocalReferenceTime (TimeProvider.UtcNow);
        }

        public ITimeProvider TimeProvider { get; }
        public TimeSpan Period { get; private set; }
        public DateTime LocalReferenceTime { get; private set; }
        /// <summary>
        /// The reference is rebuilt with Kind Unspecified so that ConvertTimeToUtc reads it in the
        /// provider's zone instead of rejecting a Local or Utc Kind that does not match that zone.
        /// Sub-second ticks are dropped by the rebuild.
        /// </summary>
        public DateTime UtcReferenceTime => TimeZoneInfo.ConvertTimeToUtc (ToUnspecifiedTime (LocalReferenceTime), TimeProvider.LocalTimeZone);

        public void ChangePeriodicity (TimeSpan period)
        {
            if (period == Period) return;

            AssertPeriod (period);

            Period = period;
            LocalReferenceTime = ComputeLocalReferenceTime (TimeProvider.UtcNow);
        }

        public bool Check () => Check (TimeProvider.UtcNow);

        public bool Check (DateTime dateTime)
        {
            var oldReferenceTime = LocalReferenceTime;
            var newReferenceTime = ComputeLocalReferenceTime (dateTime);
            // Any change of floor counts as a boundary, including a move backwards such as a clock
            // set back. Because Period is positive, equal floors always return false.
            if (newReferenceTime == oldReferenceTime && newReferenceTime < oldReferenceTime + Period) return false;

            LocalReferenceTime = newReferenceTime;

            return true;
        }

        private DateTime ComputeLocalReferenceTime (DateTime dateTime) => FloorTimeToPeriod (ConvertTimeToLocalTimeZone (dateTime), Period);

        private DateTime ComputeUtcReferenceTime (DateTime dateTime)
        {
            var localReferenceTime = ComputeLocalReferenceTime (dateTime);
            return LocalToUtc (localReferenceTime);
        }

        private DateTime LocalToUtc (DateTime utcDateTime) => TimeZoneInfo.ConvertTimeToUtc (utcDateTime, TimeProvider.LocalTimeZone);

        private DateTime ConvertTimeToLocalTimeZone (DateTime dateTime)
        {
            AssertUtcTime (dateTime);
            return TimeZoneInfo.ConvertTimeFromUtc (dateTime, TimeProvider.LocalTimeZone);
        }

        private static DateTime ToUnspecifiedTime (DateTime dateTime) => new DateTime (dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, DateTimeKind.Unspecified); // Unspecified literally means do not use any specific timezone, i.e. 'no timezone'/'floating'/'be your self'

        private static void AssertPeriod (TimeSpan period)
        {
            if (period <= TimeSpan.Zero) throw new ArgumentException ("Invalid period (duration), must be positive: " + period);
        }

        [SuppressMessage ("Big 6", "AV1552:DateTime.UtcNow, DateTime.Now, DateTimeOffset.UtcNow or DateTimeOffset.Now is used multiple times within a method / ['2']", Justification = "False positive.")]
        internal static DateTime FloorTimeToPeriod (DateTime time, TimeSpan periodicity)
        {
            if (periodicity < TimeSpan.Zero) throw new ArgumentException ($"Periodicity cannot be negative: {periodicity}");
            if (periodicity == TimeSpan.Zero) return time; // No periodicity, just return the time

            var ticks = time.Ticks;
            // The floor is taken from DateTime ticks, which count from the start of year 1. With a
            // one-hour period, 10:37:12 floors to 10:00:00, and a one-day period floors to local
            // midnight.
            var elapsedTicksSinceLastPeriodic = ticks % (periodicity.Ticks);
            var referenceTimeTicks = ticks - elapsedTicksSinceLastPeriodic;
            return new DateTime (referenceTimeTicks, time.Kind);
        }

        private static void AssertUtcTime (DateTime time)
        {
            if (time.Kind != DateTimeKind.Utc) throw new ArgumentException ("Only UTC time should be used, kind was: " + time.Kind);
        }
    }
}
