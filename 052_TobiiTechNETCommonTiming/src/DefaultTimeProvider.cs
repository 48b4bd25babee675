using System;
using System.Globalization;
using Microsoft.Win32;

namespace Tobii.Tech.NETCommon.Timing
{
    /// <inheritdoc />
    /// <summary>
    /// Time provider base on the system clock.
    /// </summary>
    public sealed class DefaultTimeProvider : ITimeProvider
    {
        #region Construction-related

        /// <summary>
        /// Creates time instance using system clock as source for time.
        /// </summary>
        static DefaultTimeProvider()
        {
            // Whenever a forward or backward shift in the system time occurs, reset culture data.
            SystemEvents.TimeChanged += OnSystemTimeChanged;
        }

        /// <summary>
        /// Runs on a system time change so that later culture and time-zone reads don't return
        /// stale cached values.
        /// </summary>
        private static void OnSystemTimeChanged(object sender, EventArgs args)
        {
            CultureInfo.CurrentCulture.ClearCachedData();
            // Clearing this cache makes TimeZoneInfo.Local, and so LocalTimeZone, re-read the
            // machine's current zone.
            TimeZoneInfo.ClearCachedData();
        }

        #endregion Construction-related

        #region ITimeProvider Members

        /// <inheritdoc />
        public DateTime UtcNow => DateTime.UtcNow;

        /// <inheritdoc />
        public TimeZoneInfo LocalTimeZone => TimeZoneInfo.Local;

        /// <inheritdoc />
        public MonotonicTimestamp Timestamp => MonotonicTimestamp.Now();

        /// <remarks>
        /// Wraps every 49.7 days.
        /// </remarks>
        /// <inheritdoc />
        public uint SystemTickCountMilliseconds => (uint) Environment.TickCount;

        #endregion ITimeProvider Members
    }
}
