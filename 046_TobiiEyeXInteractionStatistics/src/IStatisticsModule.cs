/*
 * Modules get a recorder through Init, then report values when OnStartup is called.
 */
using System;
using Tobii.Tech.NETCommon.Logging.Statistics;

namespace Tobii.EyeX.Interaction.Statistics
{
    public interface IStatisticsModule : IDisposable
    {
        void Init(IStatisticsRecorder statisticsRecorder);
        void OnStartup();
    }
}
