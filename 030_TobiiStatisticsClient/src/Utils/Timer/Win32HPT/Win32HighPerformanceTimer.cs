/*
 * Gives UTC time with high-resolution steps. It anchors a wall-clock reading at construction and
 * adds the monotonic time elapsed since then, so later system clock changes do not affect it.
 */
using System;
using Tobii.Statistics.Client.Common.Infrastructure;

namespace Tobii.Statistics.Client.Utils.Timer.Win32HPT
{
    public class Win32HighPerformanceTimer : ITimer
    {
        private readonly DateTime _startDateTime;
        private readonly ITimestamper _win32clock;
        private readonly double _startTimeStamp;

        public Win32HighPerformanceTimer()
        {
            _win32clock = new Timestamper();
            _startDateTime = DateTime.UtcNow;
            _startTimeStamp = _win32clock.GetTimestampMs();
        }

        public DateTime UTCTimeNow()
        {
            var delta = _win32clock.GetTimestampMs() - _startTimeStamp;
            // One millisecond is 10,000 ticks. An elapsed delta of 1.5 ms adds 15,000 ticks, and
            // any fraction below one tick is truncated.
            return _startDateTime + new TimeSpan((long) (delta*10000));
        }

        public TimeZoneInfo TimeZoneInfo => TimeZoneInfo.Local;
    }
}
