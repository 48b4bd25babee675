/*
 * Groups the recorders every app gets: constructing it creates an AppLifeCycle, which records a
 * start event, and disposing it disposes that recorder, which records the stop event.
 */
using System;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Recorders.System;

namespace Tobii.Statistics.Client.Recorders
{
    /// <summary>
    /// Common recorders of all apps
    /// </summary>
    public class CommonRecordersCore : BaseRecorder, IDisposable
    {
        private AppLifeCycle _lifecycle;

        public CommonRecordersCore(IStatistics statistics, ILogger logger)
        :   base(statistics, logger)
        {
            _lifecycle = SafeFunction(() => new AppLifeCycle(statistics, logger));
        }
        
        public void Dispose()
        {
            // Assigning the returned null back makes a repeated Dispose do nothing.
            _lifecycle = SafeDispose(_lifecycle);
        }
    }
}
