/*
 * Writes statistics entries to one session file at a time and opens a new session file when the
 * day changes. The constructor starts the first session and writes an app-started entry; errors
 * there are logged, not thrown. Record filters by recording level, may roll over to a new session
 * under the lock, then verifies and writes the entry, logging any failure as a warning. Dispose
 * journals the session end, writes an app-closed entry and releases the writer. In Record and
 * Dispose the lock covers every swap of, and write to, the writer.
 */
using System;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Utils;
using Tobii.Statistics.Client.Utils.Journal;

namespace Tobii.Statistics.Client.Engine
{
    internal sealed class RecordingManager : IDisposable
    {
        private readonly object _recordingLock;
        private readonly UploadManager _uploadManager;
        private readonly ILogger _logger;
        private readonly IApplicationInformation _applicationInformation;
        private readonly IFolderStorage _folderStorage;
        private readonly IUserInformation _userInformation;
        private readonly IMachineInformation _machineInformation;
        private ISessionFileWriter _sessionFileWriter; //=== Only set in Constructor AND in timebased write ===
        private readonly ISessionIO _sessionIO;
        private readonly IJournalRecorder _journalRecorder;
        private readonly ConfigurationCore _configuration;
        private readonly ITimer _timer;

        private SessionManager _sessionManager;

        public RecordingManager(UploadManager uploadManager, ILogger logger,
            IApplicationInformation applicationInformation, IFolderStorage folderStorage,
            IUserInformation userInformation, IMachineInformation machineInformation,
            ConfigurationCore configuration, ITimer timer, ISessionIO sessionIO, IJournalRecorder journalRecorder)
        {
            _uploadManager = uploadManager;
            _logger = logger;
            _applicationInformation = applicationInformation;
            _folderStorage = folderStorage;
            _userInformation = userInformation;
            _machineInformation = machineInformation;
            _configuration = configuration;
            _timer = timer;
            _sessionIO = sessionIO;
            _journalRecorder = journalRecorder;

            _recordingLock = new object();
            // Any exception from starting the session or writing the first entry is logged as an
            // error, and construction still completes.
            try
            {
                InitializeStatistics(_timer.UTCTimeNow());
                _sessionFileWriter.Write(new Entry
                {
                    Time = _timer.UTCTimeNow(),
                    ID = "common.app.started",
                    Level = Level.All
                }); //=== We will always write a start and because recording level is a property we can always set it later ===

                _sessionFileWriter.Flush = (_configuration.IGuaranteeIWillDispose == false);
            }
            catch (Exception e)
            {
                _logger.Error("Unable to initialize statistics properly. This a critical error and should never happen.");
                _logger.Error(e.ToString());
            }
        }

        /// <summary>
        /// Order matters: the SessionManager supplies the session ID used for the path, the journal
        /// entry and the header, and the header is written before any entry. SessionCount comes
        /// from a per-app counter advanced on each call, so a daily rollover also counts as a new
        /// session.
        /// </summary>
        private void InitializeStatistics(DateTime starTime)
        {
            _sessionManager = new SessionManager(starTime);
            var sessionPath = _folderStorage.ComputeSessionPath(_applicationInformation.Name, _sessionManager.SessionID);
            var developerModeInfo = _configuration.DeveloperSessionToTempDir ? "Developer" : "Live";
            _journalRecorder.Record("session.start", _sessionManager.SessionID, _applicationInformation.Name,
                _applicationInformation.Version, developerModeInfo);
            _sessionFileWriter = _sessionIO.CreateWriter(sessionPath);
            // TimeZoneOffset is the standard offset in whole minutes, without daylight saving:
            // UTC+05:30 gives 330, UTC-08:00 gives -480.
            _sessionFileWriter.Initialize(new SessionHeader
            {
                App = _applicationInformation.Name,
                Version = _applicationInformation.Version,
                ClientGuid = _userInformation.UserID,
                SessionGuid = _sessionManager.SessionID,
                MachineGuid = _machineInformation.MachineID,
                StartTimeUTC = _sessionManager.SessionStarted,
                TimeZoneOffset = (int) _timer.TimeZoneInfo.BaseUtcOffset.TotalMinutes,
                SessionCount = _folderStorage.GetAndIncreaseSessionCountForApp(_applicationInformation.Name)
            });
            _sessionFileWriter.Flush = (_configuration.IGuaranteeIWillDispose == false);
            // Base-rate registration is attempted for every new session, including each rollover.
            _uploadManager.AttemptBaseRateRegistration(_sessionManager);
        }

        public void Record(Entry entry)
        {
            // The level is read on each call, so changing RecordingLevel later takes effect with
            // the next entry, which the constructor's comment relies on.
            if (_configuration.RecordingLevel < entry.Level)
                return;
            lock (_recordingLock)
            {
                if (_configuration.UploadEveryDay)
                {
                    // Compares the calendar date, so any new day, including the same day in a
                    // later year, rolls over.
                    if (_sessionManager.SessionStarted.Date != entry.Time.Date)
                    {
                        // The old writer is closed before a new session starting at this entry's
                        // time is opened, and a background submission follows; the entry that
                        // crossed the day goes into the new session.
                        _sessionFileWriter?.Dispose();
                        InitializeStatistics(entry.Time);
                        _uploadManager.SubmitInThread();
                    }
                }
            }

            try
            {
                //============= Check the time for big jumps ================================
                entry.Verify();
                // Verify runs outside the lock; if it throws, the entry is skipped and only a
                // warning is logged.
                lock (_recordingLock)
                {
                    _sessionFileWriter.Write(entry);
                }
                
            }
            catch (Exception e)
            {
                _logger.Warning($"Unable to record entry '{entry.ID}'. Reason: {e.Message}");
            }
        }

        public void Dispose()
        {
            // Because the writer is set to null below, a second Dispose writes nothing more to the
            // session file.
            _journalRecorder.Record("session.end", _sessionManager.SessionID);
            lock (_recordingLock)
            {
                _sessionFileWriter?.Write(new Entry()
                {
                    Time = DateTime.UtcNow,
                    ID = "common.app.closed",
                    Level = Level.All
                });
                _sessionFileWriter?.Dispose();
                _sessionFileWriter = null;
            }
        }
    }
}
