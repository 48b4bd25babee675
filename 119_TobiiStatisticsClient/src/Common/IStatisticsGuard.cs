using System;

namespace Tobii.Statistics.Client.Common
{
    /// <summary>
    /// A class that controls whether or not statistics should be recorded from the consumers point of view.
    /// </summary>
    public interface IStatisticsGuard
    {
        /// <summary>
        /// Should statistics recordings and transmissions go ahead or not?
        /// </summary>
        bool CanRecordAndTransmitStatistics { get; }

        /// <summary>
        /// Called when CanRecordAndTransmitStatistics changes
        /// </summary>
        event EventHandler CanRecordAndTransmitStatisticsChanged;
    }
}
