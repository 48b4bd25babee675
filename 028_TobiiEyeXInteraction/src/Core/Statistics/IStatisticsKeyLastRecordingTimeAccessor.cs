/*
 * Per statistics key, reads a nullable last recording time and stores a new one.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.Statistics
{
    public interface IStatisticsKeyLastRecordingTimeAccessor
    {
        DateTime? GetLastRecordingTimeForStatisticsKey(string key);
        void SetLastRecordingTimeForStatisticsKey(string key, DateTime time);
    }
}
