/*
 * Converts between DateTime and milliseconds since the Unix epoch in UTC, and formats dates as
 * fixed invariant-culture text.
 */
using System;
using System.Globalization;

namespace Tobii.Statistics.Client.Utils
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Get unix time like expected in JavaScript (Msec since 1970 UTC)
        /// </summary>
        public static long ToEpochMSTime(this DateTime utcDate)
        {
            var epochTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Subtraction ignores DateTimeKind, so the input must already be UTC; the double is
            // rounded, so one and a half seconds past the epoch gives 1500.
            var msUTCSince1970 = Convert.ToInt64((utcDate - epochTime).TotalMilliseconds);

            return msUTCSince1970;
        }

        public static DateTime FromEpochMSTime(long unixTime)
        {
            var epochTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return epochTime.AddMilliseconds(unixTime);
        }

        public static string ToNiceDateTimeString(this DateTime utcDate)
        {
            // Uses a 24-hour clock and no time zone marker, and gives the same text under any
            // culture.
            return utcDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
