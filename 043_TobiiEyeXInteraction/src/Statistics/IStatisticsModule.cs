/*
 * Contract for a disposable statistics module that is initialized with a recorder and then
 * started.
 */
using System;
using Tobii.Experience.Logging.Abstractions.Statistics;

namespace Tobii.EyeX.Interaction.Statistics
{
    public interface IStatisticsModule : IDisposable
    {
        void Init(IStatisticsRecorder statisticsRecorder);
        void OnStartup();
    }
}
