using System;
using System.IO;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Engine;
using Tobii.Statistics.Client.Utils;
using Tobii.Statistics.Client.Utils.IO.Filesystem;
using Tobii.Statistics.Client.Utils.IO.Session;
using Tobii.Statistics.Client.Utils.Network;
using Tobii.Statistics.Client.Utils.Timer;

namespace Tobii.Statistics
{
    /// <summary>
    /// Logging that the statistics library reports through.
    /// </summary>
    public interface ILogger
    {
        void LogDebug(string message, Exception e = null);

        void LogInfo(string message, Exception e = null);

        void LogWarning(string message, Exception e = null);

        void LogError(string message, Exception e = null);
    }

    public enum tstats_result_t
    {
        TSTATS_RESULT_OK = 0,
        TSTATS_RESULT_ERROR_INVALID_PARAMETER = 1,
        TSTATS_RESULT_ERROR_INTERNAL = 2,
    }

    /// <summary>
    /// Usage statistics of one application: events, tracker id, upload and the user's consent.
    /// </summary>
    public interface IUsageStatistics : IDisposable
    {
        void RecordEvent(string key, params object[] arguments);

        void Upload();

        void SetTrackerId(string serialNumber);

        bool GetAllowStatistics();

        tstats_result_t SetAllowStatistics(bool allow, string apiKey);
    }

    /// <summary>
    /// Usage statistics over the statistics client. Session files go to the given path (else the
    /// client's per-user folder); the user's consent is one setting of the machine, kept in the
    /// client's machine-wide folder for every application: until the user allows statistics
    /// nothing is recorded or transmitted.
    /// </summary>
    public class UsageStatistics : IUsageStatistics
    {
        private const string ConsentFileName = "allowstatistics";

        private readonly object _lock = new object();
        private readonly string _applicationName;
        private readonly int _version;
        private readonly StatisticsClientLogger _logger;
        private readonly bool _encrypted;
        private readonly IFolderStorage _storage;
        private readonly ConsentGuard _guard;
        private string _trackerId;
        private Client.Engine.UsageStatistics _statistics;

        public UsageStatistics(string applicationName, string version, ILogger logger, bool encrypted = true, string path = "")
        {
            _applicationName = applicationName;
            _version = Client.Common.Version.Compute(version);
            _logger = new StatisticsClientLogger(logger);
            _encrypted = encrypted;
            _storage = string.IsNullOrEmpty(path) ? FolderStorage.CreateUserStorage(_logger) : new FolderStorage(path, _logger);
            _guard = new ConsentGuard(FolderStorage.CreateSystemStorage(_logger).File(ConsentFileName).FullName);
            _statistics = CreateStatistics();
        }

        public void RecordEvent(string key, params object[] arguments)
        {
            lock (_lock)
            {
                _statistics.Record(key, Level.GeneralStats, arguments);
            }
        }

        /// <summary>
        /// Closes the current session and starts a new one, which submits the closed sessions.
        /// </summary>
        public void Upload()
        {
            lock (_lock)
            {
                _statistics.Dispose();
                _statistics = CreateStatistics();
            }
        }

        public void SetTrackerId(string serialNumber)
        {
            lock (_lock)
            {
                _trackerId = serialNumber;
                if (_guard.CanRecordAndTransmitStatistics)
                {
                    _statistics.TrackerId = serialNumber;
                }
            }
        }

        public bool GetAllowStatistics()
        {
            return _guard.CanRecordAndTransmitStatistics;
        }

        public tstats_result_t SetAllowStatistics(bool allow, string apiKey)
        {
            if (string.IsNullOrEmpty(apiKey))
            {
                return tstats_result_t.TSTATS_RESULT_ERROR_INVALID_PARAMETER;
            }

            lock (_lock)
            {
                try
                {
                    _guard.Set(allow);
                    return tstats_result_t.TSTATS_RESULT_OK;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    _logger.Error("Unable to store the statistics consent: " + e.Message);
                    return tstats_result_t.TSTATS_RESULT_ERROR_INTERNAL;
                }
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _statistics.Dispose();
            }
        }

        private Client.Engine.UsageStatistics CreateStatistics()
        {
            var configuration = new Configuration { DeveloperSessionToTempDir = !_encrypted };
            var machineInformation = new MachineInformation(FolderStorage.CreateSystemStorage(_logger), _logger);
            var userInformation = new UserInformation(_storage, _logger);
            var applicationInformation = new ApplicationInformation(_applicationName, _version);
            ISessionIO sessionIO = _encrypted
                ? (ISessionIO)new SessionIO(userInformation)
                : new SessionIOTempDir(applicationInformation, userInformation, _logger);
            return new Client.Engine.UsageStatistics(configuration, applicationInformation, _logger, NativeTimer.CreateTimer(), _storage,
                machineInformation, userInformation, _trackerId, sessionIO, new NetworkService(), _guard);
        }

        /// <summary>
        /// The user's consent, kept in a file in the machine-wide folder; no file means no consent.
        /// </summary>
        private sealed class ConsentGuard : IStatisticsGuard
        {
            private readonly string _fileName;

            public ConsentGuard(string fileName)
            {
                _fileName = fileName;
                CanRecordAndTransmitStatistics = File.Exists(fileName) && bool.TryParse(File.ReadAllText(fileName), out var allowed) && allowed;
            }

            public bool CanRecordAndTransmitStatistics { get; private set; }

            public event EventHandler CanRecordAndTransmitStatisticsChanged;

            public void Set(bool allowed)
            {
                File.WriteAllText(_fileName, allowed.ToString());
                if (allowed == CanRecordAndTransmitStatistics)
                {
                    return;
                }

                CanRecordAndTransmitStatistics = allowed;
                CanRecordAndTransmitStatisticsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private sealed class StatisticsClientLogger : Client.Common.Infrastructure.ILogger
        {
            private readonly ILogger _logger;

            public StatisticsClientLogger(ILogger logger)
            {
                _logger = logger;
            }

            public void Debug(string message) => _logger.LogDebug(message);

            public void Info(string message) => _logger.LogInfo(message);

            public void Warning(string message) => _logger.LogWarning(message);

            public void Error(string message) => _logger.LogError(message);
        }
    }
}
