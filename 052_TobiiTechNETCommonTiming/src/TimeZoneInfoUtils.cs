using System;
using System.Linq;

namespace Tobii.Tech.NETCommon.Timing
{
    /// <summary>
    /// A collection of helper methods for TimeZoneInfos.
    /// </summary>
    public static class TimeZoneInfoUtils
    {
        /// <summary>
        /// Equivalent to <see cref="TimeZoneInfo.Utc"/>
        /// </summary>
        public static readonly TimeZoneInfo UtcTimeZone = TimeZoneInfo.Utc;
        /// <summary>
        /// The first system time zone found with a base UTC offset of -09:00 hours.
        /// </summary>
        public static readonly TimeZoneInfo UtcMinus9TimeZone = FindFromUtcOffset(TimeSpan.FromHours(-9));

        /// <summary>
        /// The first system time zone found with a base UTC offset of +01:00 hours.
        /// </summary>
        /// <remarks>
        /// To get a specific UTC+1 <see cref="TimeZoneInfo"/>, use <see cref="TimeZoneInfo.FindSystemTimeZoneById"/>.
        /// For example; 
        ///   <code>TimeZoneInfo.FindSystemTimeZoneById("West Central Africa Standard Time")</code>
        /// </remarks>
        public static readonly TimeZoneInfo UtcPlus1TimeZone = FindFromUtcOffset(TimeSpan.FromHours(+1));

        /// <summary>
        /// The first system time zone found with a base UTC offset of +09:00 hours.
        /// </summary>
        public static readonly TimeZoneInfo UtcPlus9TimeZone = FindFromUtcOffset(TimeSpan.FromHours(+9));


        /// <summary>
        /// Finds a matching <see cref="TimeZoneInfo"/> via a UTC offset query that is wall-clock insensitive.
        /// </summary>
        /// <param name="utcOffset"><see cref="TimeSpan"/> offset from UTC.</param>
        public static TimeZoneInfo FindFromUtcOffset(TimeSpan utcOffset)
        {
            // Only BaseUtcOffset is compared, so daylight saving is ignored and the first match in
            // enumeration order wins. If nothing matches, First throws InvalidOperationException.
            // For the static fields, that surfaces as TypeInitializationException on first use of
            // the class.
            return TimeZoneInfo.GetSystemTimeZones()
                .Select(z => z)
                .First(z => z.BaseUtcOffset == utcOffset);
        }
        /// <summary>
        /// Finds a matching <see cref="TimeZoneInfo"/> via a UTC offset query that is wall-clock insensitive.
        /// </summary>
        /// <param name="utcHourOffset">A whole number of hours that is wall-clock insensitive; EG. +1 | +2 | -6 | -10.</param>
        public static TimeZoneInfo FindFromUtcOffset(int utcHourOffset)
        {
            // Whole hours only. For zones such as +05:30, use the TimeSpan overload.
            return FindFromUtcOffset(TimeSpan.FromHours(utcHourOffset));
        }
    }
}
