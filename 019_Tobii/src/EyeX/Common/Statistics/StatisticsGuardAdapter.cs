using System;

namespace Tobii.EyeX.Common.Statistics
{
    /// <summary>
    /// Hands this assembly's guard to the statistics client, whose guard has one gate for both
    /// recording and transmitting: open only while both are allowed.
    /// </summary>
    internal class StatisticsGuardAdapter : Tobii.Statistics.Client.Common.IStatisticsGuard
    {
        private readonly IStatisticsGuard _statisticsGuard;

        public StatisticsGuardAdapter(IStatisticsGuard statisticsGuard)
        {
            _statisticsGuard = statisticsGuard;
            _statisticsGuard.CanRecordStatisticsChanged += (sender, e) => CanRecordAndTransmitStatisticsChanged?.Invoke(this, e);
            _statisticsGuard.CanTransmitStatisticsChanged += (sender, e) => CanRecordAndTransmitStatisticsChanged?.Invoke(this, e);
        }

        public bool CanRecordAndTransmitStatistics => _statisticsGuard.CanRecordStatistics() && _statisticsGuard.CanTransmitStatistics();

        public event EventHandler CanRecordAndTransmitStatisticsChanged;
    }
}
