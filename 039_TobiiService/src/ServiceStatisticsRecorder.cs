/*
 * Exposes the statistics recorder through the service's IStatisticsRecorder interface. The
 * constructor builds a recorder named for the service and gated by the given guard, Record
 * forwards to StatisticRecorder.Record, and Dispose releases the instance.
 */
using System;
using Tobii.EyeX.Common.Statistics;
using Tobii.Service.Plugin;

namespace Tobii.Service
{
    public class ServiceStatisticsRecorder : IStatisticsRecorder, IDisposable
    {
        private readonly StatisticRecorder _statisticRecorder;

        public ServiceStatisticsRecorder(IStatisticsGuard statisticsGuard)
        {
            _statisticRecorder = new StatisticRecorder("TobiiService", statisticsGuard);
        }

        public void Record(string key, params object[] data)
        {
            StatisticRecorder.Record(key, data);
        }

        public void Dispose()
        {
            if (_statisticRecorder != null)
                _statisticRecorder.Dispose();
        }
    }
}
