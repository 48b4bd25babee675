/*
 * Timer backed by the real clock: the current UTC time and the machine's local time zone.
 */
using System;
using Tobii.Statistics.Client.Common.Infrastructure;

namespace Tobii.Statistics.Client.Utils.Timer
{
    public class GenericTimer : ITimer
    {
        public DateTime UTCTimeNow()
        {
            return DateTime.UtcNow;
        }

        public TimeZoneInfo TimeZoneInfo { get { return System.TimeZoneInfo.Local; } }
    }
}
