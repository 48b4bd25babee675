using System;
using System.Collections.Generic;
using System.Threading;

namespace Tobii.EyeX.Interaction.Core.Statistics
{
    /// <summary>
    /// Spaces out the recording of statistics keys: a key enabled with an interval may be recorded
    /// again once that interval has passed since it was last recorded, and its callback, if any,
    /// is called when that time comes.
    /// </summary>
    public class StatisticsRecorderScheduler : IStatisticsRecorderScheduler, IDisposable
    {
        private readonly StatisticsKeyLastRecordingTimeAccessor _lastRecordingTimeAccessor;
        private readonly Dictionary<string, Schedule> _schedules = new Dictionary<string, Schedule>();

        public StatisticsRecorderScheduler(StatisticsKeyLastRecordingTimeAccessor lastRecordingTimeAccessor)
        {
            _lastRecordingTimeAccessor = lastRecordingTimeAccessor;
        }

        public bool HasIntervalExpiredForKey(string key)
        {
            Schedule schedule;
            lock (_schedules)
            {
                if (!_schedules.TryGetValue(key, out schedule))
                {
                    return false;
                }
            }

            var last = _lastRecordingTimeAccessor.GetLastRecordingTimeForStatisticsKey(key);
            return last == null || DateTime.UtcNow - last.Value.ToUniversalTime() >= schedule.Interval;
        }

        public void EnableForKey(string key, TimeSpan interval, Action intervalExpired)
        {
            DisableForKey(key);
            var schedule = new Schedule(interval, intervalExpired);
            lock (_schedules)
            {
                _schedules[key] = schedule;
            }

            ScheduleCallback(key, schedule);
        }

        public void DisableForKey(string key)
        {
            lock (_schedules)
            {
                if (_schedules.TryGetValue(key, out var schedule))
                {
                    schedule.Timer?.Dispose();
                    _schedules.Remove(key);
                }
            }
        }

        public void SetLastRecordingTimeForKey(string key)
        {
            _lastRecordingTimeAccessor.SetLastRecordingTimeForStatisticsKey(key, DateTime.UtcNow);
            Schedule schedule;
            lock (_schedules)
            {
                if (!_schedules.TryGetValue(key, out schedule))
                {
                    return;
                }
            }

            ScheduleCallback(key, schedule);
        }

        public void Dispose()
        {
            lock (_schedules)
            {
                foreach (var schedule in _schedules.Values)
                {
                    schedule.Timer?.Dispose();
                }

                _schedules.Clear();
            }
        }

        /// <summary>
        /// The callback fires when the interval since the last recording has passed; a key never
        /// recorded is due at once.
        /// </summary>
        private void ScheduleCallback(string key, Schedule schedule)
        {
            if (schedule.IntervalExpired == null)
            {
                return;
            }

            var last = _lastRecordingTimeAccessor.GetLastRecordingTimeForStatisticsKey(key);
            var dueIn = last == null ? TimeSpan.Zero : schedule.Interval - (DateTime.UtcNow - last.Value.ToUniversalTime());
            if (dueIn < TimeSpan.Zero)
            {
                dueIn = TimeSpan.Zero;
            }

            schedule.Timer?.Dispose();
            schedule.Timer = new Timer(_ => schedule.IntervalExpired(), null, dueIn, Timeout.InfiniteTimeSpan);
        }

        private sealed class Schedule
        {
            public Schedule(TimeSpan interval, Action intervalExpired)
            {
                Interval = interval;
                IntervalExpired = intervalExpired;
            }

            public TimeSpan Interval { get; }

            public Action IntervalExpired { get; }

            public Timer Timer { get; set; }
        }
    }
}
