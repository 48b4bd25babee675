/*
 * Per-key recording intervals: enable with an interval and expiry callback, disable, test expiry,
 * and stamp the last recording time.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.Statistics
{
    public interface IStatisticsRecorderScheduler
    {
        bool HasIntervalExpiredForKey(string key);
        void EnableForKey(string key, TimeSpan interval, Action intervalExpired);
        void DisableForKey(string key);
        void SetLastRecordingTimeForKey(string key);
    }
}
