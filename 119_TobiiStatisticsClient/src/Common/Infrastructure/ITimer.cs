using System;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
    /// <summary>
    /// Interface for retrieving a UTC and local time
    /// </summary>
    public interface ITimer
    {
        /// <summary>
        /// Get the current time
        /// </summary>
        DateTime UTCTimeNow();

        /// <summary>
        /// Get the current timezone info.
        /// </summary>
        TimeZoneInfo TimeZoneInfo { get; }
    }
}
