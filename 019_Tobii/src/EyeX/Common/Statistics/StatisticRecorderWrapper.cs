/*
 * Routes statistics calls through a single static recorder. Constructing the wrapper installs the
 * recorder, the static Record and SetTrackerId forward to it, and Dispose releases it and clears
 * the slot so another wrapper can be built.
 */
using System;
using Tobii.Experience.Logging.Abstractions.Statistics;

namespace Tobii.EyeX.Common.Statistics
{
    public class StatisticRecorderWrapper : IDisposable
    {
        private static IStatisticsRecorder _instance;

        public StatisticRecorderWrapper(IStatisticsRecorder statisticsRecorder)
        {
            // A second wrapper built while one is live throws, because all wrappers share this one
            // static slot.
            if (_instance != null)
            {
                throw new Exception("Only one recorder allowed");
            }

            _instance = statisticsRecorder;
        }

        public static void Record(string key, params object[] arguments)
        {
            // Before construction or after Dispose, calls are silently dropped.
            if (_instance == null)
            {
                return;
            }
            _instance.Record(key, arguments);
        }

        public static void SetTrackerId(string serialNumber)
        {
            if (_instance == null)
            {
                return;
            }
            _instance.SetTrackerId(serialNumber);
        }

        public void Dispose()
        {
            _instance?.Dispose();
            _instance = null;
        }
    }
}
