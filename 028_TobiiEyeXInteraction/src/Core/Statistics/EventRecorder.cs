/*
 * Forwards keyed statistics events to a replaceable recorder and filters them per key through two
 * shared concurrent maps that callers fill in directly.
 */
namespace Tobii.EyeX.Interaction.Core.Statistics
{
    using System.Collections.Concurrent;
    using Tobii.Experience.Logging.Abstractions.Statistics;

    public static class EventRecorder
    {
        public static IStatisticsRecorder Recorder { get; set; }

        public static void Record(string key, params object[] arguments)
        {
            if (Recorder == null)
            {
                return;
            }

            if (CanRecordKey(key))
            {
                Recorder?.Record(key, arguments);
            }
        }

        private static bool CanRecordKey(string key)
        {
            // A true allow-once entry is removed when it is checked, so it lets one event through.
            // For example, enabled=false with allow-once=true records the first call only and
            // suppresses every later one.
            if (KeyAllowOnceState.TryRemove(key, out bool shouldAlwaysReport) && shouldAlwaysReport)
            {
                return true;
            }

            if (KeyEnabledState.TryGetValue(key, out shouldAlwaysReport))
            {
                return shouldAlwaysReport;
            }

            // Keys that appear in neither map are recorded.
            return true;
        }

        public static ConcurrentDictionary<string, bool> KeyEnabledState { get; } = new ConcurrentDictionary<string, bool>();
        public static ConcurrentDictionary<string, bool> KeyAllowOnceState { get; } = new ConcurrentDictionary<string, bool>();
    }
}
