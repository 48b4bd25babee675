/*
 * Contract with two yes/no checks for recording and transmitting statistics, plus a change event
 * for each.
 */
namespace Tobii.EyeX.Common.Statistics
{
    using System;

    public interface IStatisticsGuard
    {
        bool CanRecordStatistics();

        bool CanTransmitStatistics();

        event EventHandler CanRecordStatisticsChanged;

        event EventHandler CanTransmitStatisticsChanged;
    }
}
