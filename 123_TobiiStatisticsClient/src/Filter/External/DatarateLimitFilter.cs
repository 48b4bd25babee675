/*
 * Caps the estimated volume passed to the parent at mbPerHour MiB per hour, with one hour's
 * allowance granted up front.
 */
using System;
using System.Linq;
using Tobii.Statistics.Client.Common;

namespace Tobii.Statistics.Client.Filter.External
{
    public class DatarateLimitFilter: BaseFilter
    {
        private readonly double _mbPerHour;
        private readonly DateTime _startTime;
        private long _recorded;

        public DatarateLimitFilter(IStatistics parent, double mbPerHour) : base(parent)
        {
            _startTime = DateTime.UtcNow;
            _mbPerHour = mbPerHour;
        }


        public override void Record(Entry entry)
        {
            var id = entry.ID;
            var args = entry.Arguments ?? new object[] { };

            var mins = (DateTime.UtcNow - _startTime).TotalMinutes;
            // After 30 minutes at 2 MB per hour, the cap is (0.5 + 1) × 2 × 1048576 = 3145728. The
            // test comes before adding, so the last accepted entry may overshoot it.
            var maxStats = (mins / 60/*min*/ + 1/*allow 60mins*/) * _mbPerHour  * 1024 * 1024;
            if (_recorded > maxStats)
                return;
            
            lock (this)
            {
                // Estimated size is 10 plus the ID length plus, for each argument, its string
                // length and one separator.
                var size = 10;
                size += id.Length;
                size += args.Sum(x => Convert.ToString(x).Length + /*space*/ 1);
                _recorded += size;
                Parent.Record(entry);
            }
        }
    }
}
