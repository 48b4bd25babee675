/*
 * Wraps a usage-statistics client in a lazily created process-wide singleton. Initialize builds
 * the client once under a lock and takes the recording level from the GatherStatistics setting.
 * The constructor subscribes to that setting, so later changes update the configuration's level.
 * Record forwards events to the client, which exists only after Initialize has run, and Dispose
 * releases the recorders and the client.
 */
using System;
using Tobii.GazeViewer.Common.Application;
using Tobii.GazeViewer.Common.Settings;
using Tobii.Statistics.Client.Engine;
using Tobii.Statistics.Client.Recorders;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Sessions;
using ZalreRia.SharedComponents.Logging;

namespace Tobii.GazeViewer.Common.Statistics
{
    public class StatisticsProxy : IDisposable
    {
        /// <summary>
        /// Lazy&lt;T&gt; creates the value thread-safely by default, so concurrent first reads of
        /// Instance share one proxy and register one settings listener.
        /// </summary>
        private static readonly Lazy<StatisticsProxy> SingletonInstance = new Lazy<StatisticsProxy>(() => new StatisticsProxy());
        /// <summary>
        /// Serializes Record calls among themselves, independent of the initialization lock.
        /// </summary>
        private readonly object _recordingLock;
        private readonly object _initializationLock;

        private Tobii.Statistics.Client.Common.Infrastructure.ILogger _logger;
        private IStatistics _statistics;
        private Configuration _configuration;
        private CommonRecorders _common;

        private bool _disposed;
        private bool _initialized;

        public static StatisticsProxy Instance
        {
            get
            {
                return SingletonInstance.Value;
            }
        }

        private StatisticsProxy()
        {
            _recordingLock = new object();
            _initializationLock = new object();
            SettingsStore.Instance.RegisterSettingsChangedListener<bool>(GazeViewerSettings.GatherStatistics, GatherStatisticsSettingChanged);
        }

        public void Record(string id, Level level, params object[] arguments)
        {
            lock (_recordingLock)
            {
                _statistics.Record(id, level, arguments);
            }
        }

        public void Initialize()
        {
            lock (_initializationLock)
            {
                // Repeated calls return here, so the client is created at most once.
                if (_initialized) return;

                var enabled = SettingsStore.Instance.GetValueOrDefault<bool>(GazeViewerSettings.GatherStatistics);
                var assemblyVersion = ApplicationInformation.Version.AsIncrementalNumber();

                // Opting out maps to Level.None rather than skipping creation, so the client
                // exists either way and the setting can be switched on later.
                this._configuration = new Configuration
                {
                    IGuaranteeIWillDispose = false,
                    DeveloperSessionToTempDir = !ApplicationInformation.IsDeployed(),
                    RecordingLevel = enabled ? Level.TobiiUsage : Level.None,
                    SubmissionPolicy = SubmissionPolicy.ManualSubmission,
                    UploadEveryDay = true
                };

                this._logger = new StatisticsLoggingAdapter();
                this._statistics = UsageStatistics.Create("GazeViewer", assemblyVersion, "", this._logger, this._configuration);
                this._common = CommonRecorders.Create(_statistics);

                // Set only after all three objects exist, so an exception above leaves the proxy
                // uninitialized and a later call tries again.
                _initialized = true;

                Log.Info("Initialized statistics: {RecordingLevel: " + _statistics.RecordingLevel + ", DeveloperSessionToTempDir: " + _configuration.DeveloperSessionToTempDir + "}");
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;

            // Both objects exist only after Initialize, so checking _statistics skips disposal
            // when the proxy was never initialized.
            if (disposing && _statistics != null)
            {
                _common.Dispose();
                _statistics.Dispose();
            }

            _disposed = true;
        }

        private void GatherStatisticsSettingChanged(object sender, SettingsChangedEventArgs<bool> args)
        {
            // Uses the same mapping as Initialize: opted in records at TobiiUsage, opted out at
            // None.
            _configuration.RecordingLevel = args.NewValue ? Level.TobiiUsage : Level.None;
        }
    }
}
