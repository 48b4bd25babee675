/*
 * Owns the current session file. Opening a session writes a journal start, creates the writer,
 * writes the header and a hashed tracker-id entry, and registers a base rate. Entries are then
 * written under a lock, and closing writes an app-closed entry. The constructor opens the session
 * at once unless recording is off; Record opens one lazily when none exists. When UploadEveryDay
 * is set, Record also rolls to a new session on a date change and submits in a thread. Exceptions
 * while opening in the constructor or while writing an entry are logged, not thrown.
 */
using System;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.PCL.Utils;
using Tobii.Statistics.Client.Utils;

namespace Tobii.Statistics.Client.Engine
{
    internal sealed class RecordingManager : IDisposable
    {
        /// <summary>
        /// Serializes session creation, rollover, writes and disposal, so a write never runs
        /// against a writer that another locked section is replacing or disposing.
        /// </summary>
        private readonly object _recordingLock;

        private readonly UploadManager _uploadManager;
        private readonly ILogger _logger;
        private readonly IApplicationInformation _applicationInformation;
        private readonly IFolderStorage _folderStorage;
        private readonly IUserInformation _userInformation;
        private readonly IMachineInformation _machineInformation;
        private readonly ISessionIO _sessionIO;
        private readonly IJournalRecorder _journalRecorder;
        private readonly ConfigurationCore _configuration;
        private readonly ITimer _timer;

        /// <summary>
        /// Write-only. A null or empty value is ignored; otherwise the id is kept for later
        /// sessions and a hashed serial-number entry is recorded at once through Record, so the
        /// level check applies to it.
        /// </summary>
        public string TrackerId
        {
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    _trackerId = value;
                    // The timestamp is the local date plus the current local time of day.
                    RecordTrackerId(new DateTime(new DateTimeOffset(DateTime.Now).Date.Ticks + DateTime.Now.TimeOfDay.Ticks),_trackerId);
                }
            }
        }
        
        private ISessionFileWriter _sessionFileWriter;
        private SessionManager _sessionManager;
        private string _trackerId;
       
        public RecordingManager(
            UploadManager uploadManager,
            ILogger logger,
            IApplicationInformation applicationInformation,
            IFolderStorage folderStorage,
            IUserInformation userInformation,
            IMachineInformation machineInformation,
            string trackerId,
            ConfigurationCore configuration,
            ITimer timer,
            ISessionIO sessionIO,
            IJournalRecorder journalRecorder)
        {
            _uploadManager = uploadManager;
            _logger = logger;
            _applicationInformation = applicationInformation;
            _folderStorage = folderStorage;
            _userInformation = userInformation;
            _machineInformation = machineInformation;
            _trackerId = trackerId;
            _configuration = configuration;
            _timer = timer;
            _sessionIO = sessionIO;
            _journalRecorder = journalRecorder;
            _recordingLock = new object();

            try
            {
                // With level None no session is opened here, and Record drops every entry, so no
                // session file is created.
                if (_configuration.RecordingLevel != Level.None)
                {
                    InitializeStatistics(_timer.UTCTimeNow());

                    //time,lvl,id,args
                    _sessionFileWriter.Write(new Entry {Time = _timer.UTCTimeNow(), ID = "common.app.started", Level = Level.All});
                    _sessionFileWriter.Flush = !_configuration.IGuaranteeIWillDispose;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Unable to initialize statistics properly. This a critical error and should never happen.");
                _logger.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Order matters: the session ID must exist before the path and journal entry use it, and
        /// the header must be written before the tracker entry reaches the writer through Record.
        /// </summary>
        private void InitializeStatistics(DateTime starTime)
        {
            _sessionManager = new SessionManager(starTime);

            var file = _folderStorage.ComputeSessionPath(_applicationInformation.Name, _sessionManager.SessionID);

            var mode = _configuration.DeveloperSessionToTempDir ? "Developer" : "Live";
            _journalRecorder.Record("session.start", _sessionManager.SessionID, _applicationInformation.Name, _applicationInformation.Version, mode);
            _sessionFileWriter = _sessionIO.CreateWriter(file);

            // TimeZoneOffset is the standard offset in whole minutes, ignoring daylight saving
            // (UTC+01:00 gives 60). SessionCount is read and incremented for each new session,
            // including daily rollovers.
            _sessionFileWriter.Initialize(new SessionHeader
            {
                App = _applicationInformation.Name,
                Version = _applicationInformation.Version,
                ClientGuid = _userInformation.UserID,
                SessionGuid = _sessionManager.SessionID,
                MachineGuid = _machineInformation.MachineID,
                StartTimeUTC = _sessionManager.SessionStarted,
                TimeZoneOffset = (int)_timer.TimeZoneInfo.BaseUtcOffset.TotalMinutes,
                SessionCount = _folderStorage.GetAndIncreaseSessionCountForApp(_applicationInformation.Name)
            });
            
            // Writes flush on every entry unless the caller has promised to dispose.
            _sessionFileWriter.Flush = !_configuration.IGuaranteeIWillDispose;

            RecordTrackerId(starTime, _trackerId);

            _uploadManager.AttemptBaseRateRegistration(_sessionManager);
        }

        private void RecordTrackerId(DateTime starTime, string trackerId)
        {
            // Only the SHA-1 Base64 hash of the id is stored; a missing id is written as the
            // literal text instead.
            var hashValue = !String.IsNullOrEmpty(trackerId) ? trackerId.GetHashFromKey() : "Not provided";

            var serialEntry = new Entry
            {
                ID = "common.eyetracker.serialnumber",
                Level = Level.GeneralStats,
                Time = starTime,
                Arguments = new object[] {hashValue}
            };
            Record(serialEntry);
        }

        public void Record(Entry entry)
        {
            // An entry passes only when the configured level is not below the entry's level in
            // enum order; None blocks every entry outright.
            if (_configuration.RecordingLevel < entry.Level || _configuration.RecordingLevel == Level.None)
                return; // no recording here

            lock (_recordingLock)
            {
                // Opens a session lazily, using the entry's time as its start, for example when
                // recording was off at construction and the level was raised later.
                if (_sessionManager == null)
                {
                    InitializeStatistics(entry.Time);

                    _sessionFileWriter.Write(new Entry {Time = _timer.UTCTimeNow(), ID = "common.app.started", Level = Level.All});
                    _sessionFileWriter.Flush = !_configuration.IGuaranteeIWillDispose;
                }
                else if (_configuration.UploadEveryDay)
                {
                    // Make sure we only have one day of statistics per file, if requested by the users
                    if (_sessionManager.SessionStarted.Date != entry.Time.Date)
                    {
                        _sessionFileWriter?.Dispose();
                        InitializeStatistics(entry.Time);
                        _uploadManager.SubmitInThread(); // Because we just rolled a day and started a new session we can submit our data
                    }
                }
            }

            // Writing takes the lock a second time after Verify, so an entry that fails
            // verification never touches the file and costs only a warning.
            try
            {
                entry.Verify();

                lock (_recordingLock)
                {
                    _sessionFileWriter.Write(entry);
                }
            }
            catch (Exception ex)
            {
                _logger.Warning($"Unable to record entry '{entry.ID}'. Reason: {ex.Message}");
            }
        }

        /// <summary>
        /// The journal end is logged only if a session was opened. Nulling the writer makes a
        /// second Dispose write nothing.
        /// </summary>
        public void Dispose()
        {
            if (_sessionManager != null)
                _journalRecorder.Record("session.end", _sessionManager.SessionID);

            lock (_recordingLock)
            {
                _sessionFileWriter?.Write(new Entry {Time = DateTime.UtcNow, ID = "common.app.closed", Level = Level.All});
                _sessionFileWriter?.Dispose();
                _sessionFileWriter = null;
            }
        }
    }
}
