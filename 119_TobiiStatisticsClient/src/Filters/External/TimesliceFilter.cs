/*
 * Forwards entries only during the first secondsToRecord of each inSecondsTime cycle, measured in
 * UTC wall-clock time since construction.
 */
using System;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Filters.External
{
    /// <summary>
    ///     Allows to make a recurring record every x seconds.
    /// </summary>
    public class TimesliceFilter : BaseFilter
    {
        private readonly double _secondsToRecord;
        private readonly double _inSecondsTime;
        private readonly DateTime _start;

        public TimesliceFilter(IStatistics parent, double secondsToRecord, double inSecondsTime) : base(parent)
        {
            _secondsToRecord = secondsToRecord;
            _inSecondsTime = inSecondsTime;
            _start = DateTime.UtcNow;
        }

        public override void Record(Entry entry)
        {
            var time = (DateTime.UtcNow - _start).TotalSeconds;
            // Example with 5 and 60: at 122 s elapsed, 122 % 60 = 2 is below 5, so the entry is
            // forwarded; at 125 s the remainder is 5, so it is dropped.
            if (time%_inSecondsTime < _secondsToRecord)
                Parent.Record(entry);
        }
    }
}
