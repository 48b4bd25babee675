using System;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.JalmeTro.Interaction.Modules.ScreenTime.Aggregation
{
	/// <summary>
	/// Utility class that identifies when a periodicity has completed since last check.
	/// </summary>
	public sealed class Periodic
	{
		/// <summary>
		/// Creates a new Periodic instance with the specified time provider and period.
		/// </summary>
		/// <param name="timeProvider">TimeProvider to use for time retrieval.</param>
		/// <param name="period">Periodicity to use, must be positive (non zero).</param>
		/// <exception cref="ArgumentException">If period is <= 0</exception>
		public Periodic(ITimeProvider timeProvider, TimeSpan period)
		{
			AssertPeriod(period);

			TimeProvider = timeProvider;
			Period = period;
			// The first block starts at the floor of now in local time, not at now, so the first
			// block may be shorter than Period.
			LocalReferenceTime = ComputeLocalReferenceTime(TimeProvider.UtcNow);
		}

		/// <summary>
		/// TimeProvider associated with this instance.
		/// </summary>
		public ITimeProvider TimeProvider { get; }

		/// <summary>
		/// The periodicity of checks performed on this instance.
		/// </summary>
		public TimeSpan Period { get; private set; }

		/// <summary>
		/// The current reference time, used as local time basis for calcultion. Initially,
		/// this is the result if calling UpdateTime.
		/// </summary>
		public DateTime LocalReferenceTime { get; private set; }

		/// <summary>
		/// Converts the current local time to UTC time using the current local reference time.
		/// </summary>
		public DateTime UtcReferenceTime =>
			TimeZoneInfo.ConvertTimeToUtc(ToUnspecifiedTime(LocalReferenceTime), TimeProvider.LocalTimeZone);

		/// <summary>
		/// Changes the periodicity to the new value, causing a reset of the reference
		/// time.
		///
		/// Note: if the new value is the same as the the old value, nothing happens.
		/// </summary>
		/// <param name="period">New periodicity to replace.</param>
		public void ChangePeriodicity(TimeSpan period)
		{
			// Same period leaves the reference time alone, so repeated settings updates do not
			// restart the block.
			if (period == Period)
			{
				return;
			}

			AssertPeriod(period);

			Period             = period;
			// Changing the period realigns to the block containing now.
			LocalReferenceTime = ComputeLocalReferenceTime(TimeProvider.UtcNow);
		}

		/// <summary>
		/// Checks whether or not the periodic duration has been passed since last
		/// call to CheckPeriod. If the periodicity has passed the reference time
		/// is updated.
		/// </summary>
		/// <returns>
		/// True if periodicity has passed (reference time updated), false otherwise.
		/// </returns>
		public bool Check()
		{
			// The provider's UtcNow must be of Utc kind or the conversion throws.
			return Check(TimeProvider.UtcNow);
		}

		/// <summary>
		/// Variant of Check which uses the supplied dateTime instead of
		/// DateTime.UtcNow. The dateTime param must be UTC time, or an
		/// ArgumentException is thrown.
		/// </summary>
		/// <param name="dateTime">Reference DateTime to use in calculations, must be UTC.</param>
		/// <returns>
		/// True if periodicity has passed (reference time updated), false otherwise.
		/// </returns>
		public bool Check(DateTime dateTime)
		{
			var oldLocalReferenceTime = LocalReferenceTime;
			var localReferenceTime    = ComputeLocalReferenceTime(dateTime);

			// Any change of block reports true, including moving backwards in time, such as a
			// clock change or a local offset change.
			if (localReferenceTime == oldLocalReferenceTime && localReferenceTime < (oldLocalReferenceTime + Period))
			{
				return false;
			}

			LocalReferenceTime = localReferenceTime;

			return true;
		}

		/// <summary>
		/// Calculate the local DateTime of the periodic block of time which contains
		/// the provided utcDateTime.
		/// </summary>
		/// <param name="dateTime">Reference DateTime to use in calculations, must be UTC.</param>
		/// <returns>The local DateTime of the periodic block associated with utcDateTime.</returns>
		private DateTime ComputeLocalReferenceTime(DateTime dateTime)
		{
			// Blocks align in local time, so a one day period starts at local midnight rather than
			// UTC midnight.
			return FloorTimeToPeriod(ConvertTimeToLocalTimeZone(dateTime), Period);
		}

		/// <summary>
		/// Converts the current local reference time to UTC time.
		/// </summary>
		/// <param name="dateTime">Reference DateTime to use in calculations, must be UTC.</param>
		/// <returns></returns>
		private DateTime ComputeUtcReferenceTime(DateTime dateTime)
		{
			var localReferenceTime = ComputeLocalReferenceTime(dateTime);
			return LocalToUtc(localReferenceTime);
		}

		/// <summary>
		/// Converts specified local time to UTC using the local timezone.
		/// </summary>
		/// <param name="utcDateTime">Local time to convert to UTC.</param>
		/// <returns>Time converted to UTC.</returns>
		private DateTime LocalToUtc(DateTime utcDateTime)
		{
			return TimeZoneInfo.ConvertTimeToUtc(utcDateTime, TimeProvider.LocalTimeZone);
		}

		/// <summary>
		/// Converts specified time to local time zone.
		///
		/// Note: the kind of the input will be matched (UTC -> Caller says IsUTC -> throws,
		/// etc) and an exception is thrown otherwise.
		/// </summary>
		/// <param name="dateTime">Local time to convert to local time zone.</param>
		/// <returns>Time converted to match this processes local time zone.</returns>
		private DateTime ConvertTimeToLocalTimeZone(DateTime dateTime)
		{
			// Local or Unspecified input throws rather than being converted silently.
			AssertUtcTime(dateTime);

			return TimeZoneInfo.ConvertTimeFromUtc(dateTime, TimeProvider.LocalTimeZone);
		}

		/// <summary>
		/// Converts the specifed DateTime into a DateTime with kind DateTimeKind.Unspecified.
		/// </summary>
		/// <param name="dateTime">The DateTime to convert.</param>
		/// <returns>
		/// New DateTime with Kind=Unspecified containing the time components specified in dateTime.
		/// </returns>
		private static DateTime ToUnspecifiedTime(DateTime dateTime)
		{
			return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute,
				dateTime.Second, DateTimeKind.Unspecified);
		}

		/// <summary>
		/// Asserts that the specified Period value is positive. If not an ArgumentException is thrown.
		/// </summary>
		/// <param name="period">Period to validate.</param>
		/// <exception cref="ArgumentException">If period is <= 0</exception>
		private static void AssertPeriod(TimeSpan period)
		{
			if (period <= TimeSpan.Zero)
			{
				throw new ArgumentException("Invalid period (duration), must be positive: " + period.ToString());
			}
		}

		/// <summary>
		/// Returns a local time which is a floor of time when based on periodicity.
		///
		/// Eg. time = 12:35:12 periodicity = 1 minute returns 12:35:00.
		/// </summary>
		/// <param name="time">Time to realign.</param>
		/// <param name="periodicity">Periodicity of the value to re-align to.</param>
		/// <returns>Re-aligned value, time if periodicity is zero.</returns>
		internal static DateTime FloorTimeToPeriod(DateTime time, TimeSpan periodicity)
		{
			if (periodicity < TimeSpan.Zero)
			{
				throw new ArgumentException("Periodicity cannot be negative: " + periodicity.ToString());
			}
			else if (periodicity == TimeSpan.Zero)
			{
				return time;
			}

			var timeTicks = time.Ticks;
			// Example: 12:35:12 with a 10 minute period leaves a 5:12 remainder and floors to
			// 12:30:00.
			var remainderTimeTicks = timeTicks % periodicity.Ticks;
			var reAlignedTimeTicks = timeTicks - remainderTimeTicks;

			// The input Kind is kept, so a local time stays local.
			return new DateTime(reAlignedTimeTicks, time.Kind);
		}

		/// <summary>
		/// Asserts that a specified DateTime is in UTC kind, otherwise an exception is thrown.
		/// </summary>
		/// <param name="time">Time to assert UTC kind for.</param>
		/// <exception cref="ArgumentException">Thrown if time is not of kind DateTimeKind.Utc.</exception>
		private static void AssertUtcTime(DateTime time)
		{
			if (time.Kind != DateTimeKind.Utc)
			{
				throw new ArgumentException("Only UTC time should be used, kind was: " + time.Kind.ToString());
			}
		}
	}
}
