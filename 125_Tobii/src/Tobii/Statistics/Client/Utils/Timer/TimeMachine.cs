/*
 * Timer whose current time is set by hand, so code reading it sees a fixed moment; the time zone
 * is still the local one.
 */
using System;
using Tobii.Statistics.Client.Common.Infrastructure;

namespace Tobii.Statistics.Client.Utils.Timer
{
    public class TimeMachine : ITimer
    {
        private DateTime _now;

        public void SetUTCTimeNow(DateTime now)
        {
            _now = now;
        }

        /// <summary>
        /// Returns default(DateTime) until SetUTCTimeNow is called.
        /// </summary>
        public DateTime UTCTimeNow()
        {
            return _now;
        }

        public TimeZoneInfo TimeZoneInfo { get { return System.TimeZoneInfo.Local; } }
    }
}
