/*
 * Statistics recorder contract with an initialization flag, an initialization step, and disposal.
 */
using System;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Service.Session;

namespace Tobii.Service
{
    public interface IStatisticsHandler : IRecordStatistics, IDisposable
    {
        bool Initialized { get; }
        void Init();
    }
}
