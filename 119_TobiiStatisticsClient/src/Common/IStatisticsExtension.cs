/*
 * Adds a Record overload to IStatistics that builds an Entry from an ID, a level and arguments,
 * stamps it with the statistics object's Timer.UTCTimeNow(), and passes it to the interface's own
 * Record(Entry).
 */
namespace Tobii.Statistics.Client.Common
{
    using Tobii.Statistics.Client.Common.Sessions;
    using Tobii.Statistics.Client.Common.Infrastructure;

    public static class IStatisticsExtension
    {
        public static void Record(this IStatistics statistics,
                                  string           id,
                                  Sessions.Level   stats,
                                  params object[]  arguments)
        {
            var entry = new Entry()
            {
                ID = id, Level = stats, Arguments = arguments, Time = statistics.Timer.UTCTimeNow()
            };

            statistics.Record(entry);
        }
    }
}
