using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Common
{
    public static class IStatisticsExtension
    {
        /// <summary>
        /// Record statistic event info.
        /// <para></para>
        /// This method always uses the configured timer.
        /// </summary>
        /// <param name="id">Entry ID</param>
        /// <param name="stats">level for this entry</param>
        /// <param name="arguments">Data associated with this entry. These are concatenated after the timestamp of the entry before written to file.</param>
        public static void Record(this IStatistics statistics, string id, Level stats, params object[] arguments)
        {
            var entry = new Entry
            {
                ID = id,
                Level = stats,
                Arguments = arguments,
                Time = statistics.Timer.UTCTimeNow()
            };
            statistics.Record(entry);

        }
    }
}
