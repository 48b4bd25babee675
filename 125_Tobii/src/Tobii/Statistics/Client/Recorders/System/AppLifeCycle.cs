/*
 * Marks an app's lifetime in statistics with a start event under the prefix common.lifecycle at
 * construction and a stop event at each Dispose call.
 */
using System;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Recorders.System
{
    public class AppLifeCycle : BaseRecorder, IDisposable
    {
        public AppLifeCycle(IStatistics statistics, ILogger logger) 
            : base(statistics, logger, "common.lifecycle")
        {
            Record("start", Level.GeneralStats);
        }

        public void Dispose()
        {
            Record("stop", Level.GeneralStats);
        }
    }
}
