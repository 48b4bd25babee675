/*
 * Forwards entries only during a recurring window: the first secondsToRecord seconds of every
 * inSecondsTime-second period, counted in UTC wall-clock time from construction.
 */
using System;
using JetBrains.Annotations;
using Tobii.Statistics.Client.Common;

namespace Tobii.Statistics.Client.Filter.External
{
    public class TimesliceFilter : BaseFilter
    {
        private readonly double _secondsToRecord;
        private readonly double _inSecondsTime;
        private readonly DateTime _start;

        public TimesliceFilter([NotNull]IStatistics parent, double secondsToRecord, double inSecondsTime) : base(parent)
        {
            _secondsToRecord = secondsToRecord;
            _inSecondsTime = inSecondsTime;
            _start = DateTime.UtcNow;
        }

        public override void Record(Entry entry)
        {
            var seconds = (DateTime.UtcNow - _start).TotalSeconds;

            // With 10 s recorded in every 60 s, an entry at 125 s has residual 5 and passes; one
            // at 75 s has residual 15 and is dropped.
            var residual = seconds % _inSecondsTime;

            if (residual < _secondsToRecord)
            {
                Parent.Record(entry);
            }
        }
    }
}
