/*
 * Records this statistics library's own file version once at construction, packed as one integer,
 * so 1.2.3 gives 1002003.
 */
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Recorders.System
{
    public class StatisticsVersionRecorder : BaseRecorder
    {
        public StatisticsVersionRecorder(IStatistics statistics, ILogger logger) : base(statistics, logger, "common.statistics") {
            Record("version", Level.GENERAL, Version.StatisticsDLL);
        }
    }
}
