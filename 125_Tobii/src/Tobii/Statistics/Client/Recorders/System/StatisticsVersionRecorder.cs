/*
 * Records once, at construction, this statistics assembly's packed version under "version", e.g.
 * 1002003 for file version 1.2.3.
 */
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;


namespace Tobii.Statistics.Client.Recorders.System
{
    public class StatisticsVersionRecorder : BaseRecorder
    {
        public StatisticsVersionRecorder(IStatistics statistics, ILogger logger)
            : base(statistics, logger, "common.statistics")
        {
            Record("version", Level.GeneralStats, Version.StatisticsDLL);
        }
    }
}
