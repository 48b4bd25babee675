using System;
using System.Globalization;
using Microsoft.Win32;

namespace Tobii.EyeX.Interaction.Core.Statistics
{
    /// <summary>
    /// Keeps the time each statistics key was last recorded in the user's registry, so recording
    /// intervals span restarts.
    /// </summary>
    public class StatisticsKeyLastRecordingTimeAccessor : IStatisticsKeyLastRecordingTimeAccessor
    {
        private const string SubKey = @"SOFTWARE\Tobii\EyeX\Interaction\StatisticsRecordingTimes";

        public DateTime? GetLastRecordingTimeForStatisticsKey(string key)
        {
            using (var registryKey = Registry.CurrentUser.OpenSubKey(SubKey))
            {
                var value = registryKey?.GetValue(key) as string;
                return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var time) ? time : (DateTime?)null;
            }
        }

        public void SetLastRecordingTimeForStatisticsKey(string key, DateTime time)
        {
            using (var registryKey = Registry.CurrentUser.CreateSubKey(SubKey))
            {
                registryKey?.SetValue(key, time.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture));
            }
        }
    }
}
