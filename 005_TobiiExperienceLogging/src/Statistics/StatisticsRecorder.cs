using System;
using System.Collections.Generic;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Statistics;

namespace Tobii.Experience.Logging.Statistics
{
    /// <summary>
    /// Wrapper around the legacy StatisticsRecorder, that provides the logic in the Init method.
    /// </summary>
    public class StatisticsRecorder : IStatisticsRecorder, IDisposable
    {
        private readonly IUsageStatisticsFactory _usageStatisticsFactory;
        protected IUsageStatistics Instance;
        private readonly List<string> _onceLoggedKeys = new();
        private readonly object _recordLockObject = new();

        public StatisticsRecorder(IUsageStatisticsFactory usageStatisticsFactory)
        {
            _usageStatisticsFactory = usageStatisticsFactory;
        }

        /// <summary>
        /// Only the first call creates the instance; later calls return early and ignore their
        /// arguments.
        /// </summary>
        public void Init(
            string applicationName,
            IStatisticsDatabasePath defaultDatabasePath,
            string path = "")
        {
            lock (_recordLockObject)
            {
                this.LogDebug("Instantiating StatisticsRecorder");
                if (Instance != null)
                {
                    return;
                }

                Instance = _usageStatisticsFactory.CreateUsageStatisticsForApplication(
                    applicationName,
                    defaultDatabasePath,
                    path: path);
                this.LogDebug("Finished instantiating statistics");
            }
        }

        /// <inheritdoc />
        public virtual void Record(string key, params object[]? arguments)
        {
            Record(key, false, arguments);
        }

        /// <inheritdoc />
        public virtual void RecordOncePerSession(string key, params object[]? arguments)
        {
            Record(key, true, arguments);
        }

        /// <summary>
        /// Normally statistics is uploaded in regular intervals when an upload key has been set. But you can manually upload
        /// if you feel like it.
        /// </summary>
        public void Upload()
        {
            lock (_recordLockObject)
            {
                if (Instance == null)
                {
                    this.LogWarning("Trying to upload the statistics before Init is called");
                    return;
                }

                Instance?.Upload();
            }
        }

        /// <summary>
        /// Sets the tracker id, which allows us to count stats per tracker in Elastisearch
        /// </summary>
        /// <param name="serialNumber">The serial number of the connected tracker.</param>
        public void SetTrackerId(string serialNumber)
        {
            lock (_recordLockObject)
            {
                if (Instance == null)
                {
                    this.LogWarning("Trying to set tracker id before Init is called");
                    return;
                }

                Instance?.SetTrackerId(serialNumber);
            }
        }

        /// <summary>
        /// Clearing the instance lets Init create a fresh one later, though already-recorded
        /// once-per-session entries are kept.
        /// </summary>
        public void Dispose()
        {
            lock (_recordLockObject)
            {
                Instance?.Dispose();
                Instance = null;
            }
        }

        /// <summary>
        /// Everything runs under one lock so the once-per-session set and the instance stay
        /// consistent across threads.
        /// </summary>
        private void Record(string key, bool logOncePerSession, params object[]? arguments)
        {
            lock (_recordLockObject)
            {
                if (Instance == null)
                {
                    this.LogWarning(
                        "Trying to record " + key + " with arguments: " + string.Join("::", arguments ?? Array.Empty<object>()) +
                        " before Init is called");
                    return;
                }

                // Only record statistics once if specified, and only record it once for the specified arguments.
                // The key's length leads, so a longer key cannot match a shorter key plus arguments.
                var onceKey = key?.Length + ":" + key + string.Join("::", arguments ?? Array.Empty<object>());
                if (logOncePerSession && _onceLoggedKeys.Contains(onceKey))
                {
                    return;
                }

                if (logOncePerSession)
                {
                    // The entry is added before recording, so it stays marked even if recording
                    // then throws.
                    _onceLoggedKeys.Add(onceKey);
                }

                // Null or empty arguments give an empty suffix in the debug line.
                var argumentsText = arguments == null || arguments.Length == 0
                                        ? string.Empty
                                        : "with arguments: " + string.Join("::", arguments);
                this.LogDebug("Recording key: " + key + " " + argumentsText);
                // Rect, Point and Size arguments are flattened to plain numbers before being
                // passed on.
                Instance.RecordEvent(key, StatisticsUtils.CreateArgumentArrayFrom(arguments ?? Array.Empty<object>()));
            }
        }
    }
}
