using System;

namespace Tobii.EyeX.Interaction.Core.Statistics
{
    /// <summary>
    /// Whether statistics may be recorded and whether they may be transmitted; the events say
    /// when an answer may have changed. The plug-in (Tobii.EyeX.Interaction.Extensions2) binds it.
    /// </summary>
    public interface IStatisticsGuard
    {
        bool CanRecordStatistics();

        bool CanTransmitStatistics();

        event EventHandler CanRecordStatisticsChanged;

        event EventHandler CanTransmitStatisticsChanged;
    }
}
