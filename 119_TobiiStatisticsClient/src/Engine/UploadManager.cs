/*
 * Moves recorded sessions from local storage to the server and wires the statistics engine
 * together. UploadManager lists this app's session files and handles each one in turn. It offers
 * the session to the server and uploads its JSON gzipped when asked. It deletes the file when it
 * is uploaded, discarded or unreadable, and journals each step; a run stops after three upload
 * errors in a row. UsageStatisticsCore builds the shared helpers, then creates the upload,
 * recording and maintenance objects only while the optional guard allows statistics, and rebuilds
 * or shuts them down when the guard's event fires.
 */
namespace Tobii.Statistics.Client.Engine
{
    using Newtonsoft.Json;
    using System;
    using System.IO.Compression;
    using System.Text;
    using Tobii.Statistics.Client.Common.Infrastructure;
    using Tobii.Statistics.Client.Common.Sessions;
    using Tobii.Statistics.Client.Engine.APIServer;
    using Tobii.Statistics.Client.Engine.APIServer.Calls.Session;
    using Tobii.Statistics.Client.Utils;
    using Tobii.Statistics.Client.Utils.Network;
    using System.Threading.Tasks;

    public sealed class UploadManager : IDisposable
    {
        private readonly ConfigurationCore                                  _configuration;
        private readonly Common.Sessions.IApplicationInformation            _applicationInformation;
        private readonly Common.Infrastructure.ILogger                     _logger;
        private readonly Common.Infrastructure.IUserInformation             _userInformation;
        private readonly Common.Infrastructure.IMachineInformation          _machineInformation;
        private readonly Common.Infrastructure.INetworkService              _networkService;
        private readonly Common.Infrastructure.IJournalRecorder             _journalRecorder;
        private readonly Engine.SessionFileHelper                           _sessionFileHelper;

        /// <summary>
        /// Taken with Monitor.TryEnter, so a submission started while another is running returns
        /// immediately instead of waiting.
        /// </summary>
        private readonly object                                             _submissionLock             = new object();

        public UploadManager(ConfigurationCore                              configuration,
                             Common.Sessions.IApplicationInformation        applicationInformation,
                             Common.Infrastructure.ILogger                 logger,
                             SessionFileHelper                              sessionFileHelper,                               
                             Common.Infrastructure.IUserInformation         userInformation,
                             Common.Infrastructure.IMachineInformation      machineInformation,
                             Common.Infrastructure.INetworkService          networkService,
                             Common.Infrastructure.IJournalRecorder        journalRecorder)
        {
            _configuration          = configuration;
            _applicationInformation = applicationInformation;
            _logger                 = logger;
            _sessionFileHelper      = sessionFileHelper;
            _userInformation        = userInformation;
            _machineInformation     = machineInformation;
            _networkService         = networkService;
            _journalRecorder        = journalRecorder;
        }

        /// <summary>
        /// Returns at once. The run happens on a thread-pool task that no caller awaits, and a run
        /// that overlaps another exits early on the lock.
        /// </summary>
        public void SubmitInThread()
        {
            Task.Run(() => SubmitSynchronously());
        }

        /// <summary>
        /// SubmitSynchronously separates only UploadError from the rest: UploadError counts toward
        /// the three-in-a-row stop, and every other outcome resets the count.
        /// </summary>
        enum UploadOutcome {
            Locked,
            InternalError,
            Deleted,         // The session was deleted because it couldn't be read or held invalid data
            UploadError,    // We couldn't upload the session for some reason...
            Discarded,       // Discarded, but that is actually a way to say "task completed"
            Uploaded        // We uploaded ok!
        }

        /// <summary>
        /// Handles one file and reports how it ended. On Locked and UploadError the file stays on
        /// disk for a later run, and it is deleted on Deleted, Discarded and Uploaded. Every return
        /// after the session file is read disposes it first.
        /// </summary>
        private UploadOutcome AttemptToUploadFile(IFile file, UploadClient uploadClient)
        {
            ISessionFile sessionFile = null;
            try
            {
                _logger.Debug($"Trying to submit {file.Name}");

                // A locked file is left untouched and is not journaled; since Locked is not
                // UploadError, it also resets the error streak.
                if (file.IsFileLocked)
                {
                    _logger.Debug("Ignoring because session is in use.");
                    return UploadOutcome.Locked;
                }

                // Read session file, because we need the session ID        
                sessionFile = _sessionFileHelper.Read(file);
                // No session ID is known for an unreadable file, so it is only logged and deleted,
                // with no journal entry.
                if (sessionFile == null)
                {
                    _logger.Debug($"Deleting session because it can't be read.");
                    file.Delete();
                    return UploadOutcome.Deleted;
                }

                var sessionHeader = sessionFile.Header;
                var entries = sessionFile.Entries();
                if (sessionHeader == null || entries == null)
                {
                    // The journal entry needs SessionGuid, so it is written only when the header
                    // exists.
                    if (sessionHeader != null)
                        _journalRecorder.Record("submission.error.invalid", sessionFile.Header.SessionGuid);
                    sessionFile.Dispose();

                    _logger.Debug("Deleting session because it has invalid data.");
                    file.Delete();
                    return UploadOutcome.Deleted;
                }

                // Journal records mark each step with the session Guid: offer, then one of
                // error.offer, discard, or upload, and after upload either success or
                // error.upload.
                _journalRecorder.Record("submission.offer", sessionFile.Header.SessionGuid);

                // Offer session                        
                var offerResult = uploadClient.Offer(sessionHeader, entries);
                // A missing or non-Ok reply keeps the file for a later attempt and counts as an
                // upload error.
                if (offerResult == null || offerResult.Status != BaseIncoming.IncomingStatus.Ok)
                {
                    _journalRecorder.Record("submission.error.offer", sessionFile.Header.SessionGuid);
                    sessionFile.Dispose();

                    // RawJSONString is read only when a reply exists; otherwise a fixed note is
                    // logged.
                    var rawJson = offerResult != null ? offerResult.RawJSONString : "Result failed with null";
                    _logger.Debug($"Ignoring for the time being since we didn't get a good server connection.");
                    _logger.Debug(rawJson);
                    return UploadOutcome.UploadError;
                }

                // Check if the server discarded the session
                if (offerResult.Command != Tobii.Statistics.Client.Engine.APIServer.Calls.Session.Commands.Upload)
                {
                    // Any Command other than Commands.Upload counts as a discard: the file is
                    // deleted and Discarded is returned, which the caller treats like success.
                    _journalRecorder.Record("submission.discard", sessionFile.Header.SessionGuid);
                    sessionFile.Dispose();

                    _logger.Debug($"Server asked us to discard the session. Will delete it.");
                    file.Delete();
                    return UploadOutcome.Discarded;
                }

                _journalRecorder.Record("submission.upload", sessionFile.Header.SessionGuid);

                // The session's JSON text is encoded as UTF-8 here, and UploadClient.SubmitSession
                // gzip-compresses those bytes.
                var sessionFileDataJSON = sessionFile.JSON;

                // Submit session data
                var submitResult = uploadClient.SubmitSession(sessionHeader, Encoding.UTF8.GetBytes(sessionFileDataJSON));

                // A null submitResult would throw here and land in the catch below, which returns
                // InternalError.
                if (submitResult.Status == BaseIncoming.IncomingStatus.Ok)
                {
                    _journalRecorder.Record("submission.success", sessionFile.Header.SessionGuid);
                    sessionFile.Dispose();

                    _logger.Debug("Sucessfully uploaded session. Deleting it.");
                    file.Delete();
                    return UploadOutcome.Uploaded;
                }

                // The upload failed after a successful offer: the file stays on disk and the next
                // run offers it again.
                _journalRecorder.Record("submission.error.upload", sessionFile.Header.SessionGuid);
                sessionFile.Dispose();

                _logger.Debug("Failed to upload session. Ignoring it for the time being.");
                _logger.Debug(submitResult.RawJSONString);
                return UploadOutcome.UploadError;
            }
            catch (Exception ex)
            {
                // Any exception, including one from Delete or from the network calls, is logged at
                // Info level. The session file is released if it was read, and InternalError is
                // returned.
                _logger.Info($"Unable to process file: {file}. Reason: {ex.Message}");
                sessionFile?.Dispose();
            }

            return UploadOutcome.InternalError;
        }

        /// <summary>
        /// Processes the session files of this app in listing order, on the calling thread. It does
        /// nothing when the recording level is None or when another run holds the lock.
        /// </summary>
        public void SubmitSynchronously()
        {
            if (_configuration.RecordingLevel == Level.None)
                return;                
            
            bool wasLocked = false;
            try
            {
                // TryEnter takes no timeout; wasLocked records whether this call owns the lock, so
                // finally releases it only in that case.
                wasLocked = System.Threading.Monitor.TryEnter(_submissionLock);
                if (!wasLocked)
                    return;

                // A fresh client is made for each run. If the constructor throws on a bad URL, the
                // exception leaves this method, but finally still frees the lock.
                var uploadClient = new UploadClient(_configuration.UploadURL, _logger, _networkService);

                int errorsInARow = 0;

                // Attempt to submit each file
                _logger.Info("Submitting sessions now.");
                foreach (var file in _sessionFileHelper.ListSessionFilesForThisApp())
                {
                    var status = AttemptToUploadFile(file, uploadClient);
                    // Example: the outcomes UploadError, UploadError, Uploaded, UploadError give
                    // streaks of 1, 2, 0 and 1, and the loop continues. Three UploadError outcomes
                    // in a row end the run at the third, leaving the remaining files for a later
                    // run.
                    if (status == UploadOutcome.UploadError)
                    {
                        errorsInARow += 1;
                        if (errorsInARow != 3)
                        {
                            continue;
                        }

                        _logger.Warning("Failed 3 sessions in a row, giving up to upload.");
                        return;
                    }
                    
                    // Every outcome other than UploadError resets the streak, Locked and
                    // InternalError included.
                    errorsInARow = 0;
                }
            }
            finally
            {
                // Monitor.Exit throws SynchronizationLockException on a thread that does not own
                // the lock, hence this check.
                if (wasLocked)
                    System.Threading.Monitor.Exit(_submissionLock);
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Sends a session check-in unless baserate tracking is disabled or
        /// DeveloperSessionToTempDir is set. The client is built on the calling thread, so a base
        /// URL ending in '/' throws to the caller; the check-in itself runs on a task that is not
        /// awaited.
        /// </summary>
        public void AttemptBaseRateRegistration(SessionManager sessionManager)
        {
            if (!_configuration.EnableBaserateTracking)
                return;
            
            if (_configuration.DeveloperSessionToTempDir)
                return;

            var baserateClient = new BaserateClient(_configuration.UploadURL, _logger,
                                                    _applicationInformation, _machineInformation,
                                                    sessionManager, _userInformation, _networkService);

            Task.Run(() => baserateClient.RegisterThisSession());
        }

    }

    /// <summary>
    /// Entry point that implements IStatistics. Record and ManualSubmit act only while the guard is
    /// absent or allows statistics. If the guard denied statistics at construction, the recording,
    /// upload and maintenance managers stay null until it allows them.
    /// </summary>
    public class UsageStatisticsCore : Common.IStatistics, IDisposable
    {
        private readonly ConfigurationCore                                  _configuration;
        private readonly Common.IStatisticsGuard                            _statisticsGuard;
        private readonly Common.Sessions.IApplicationInformation            _applicationInformation;
        private readonly Common.Infrastructure.ILogger                     _logger;
        private readonly Common.Infrastructure.ITimer                       _timer;
        private readonly Common.Infrastructure.IFolderStorage               _userStorage;
        private readonly Common.Infrastructure.IUserInformation             _userInformation;
        /// <summary>
        /// Not readonly because the TrackerId setter replaces it; the stored value is passed to any
        /// RecordingManager built later.
        /// </summary>
        private string                                                      _trackerId;
        private readonly Common.Infrastructure.ISessionIO                   _sessionIO;
        private readonly Common.Infrastructure.INetworkService              _networkService;
        private readonly Common.Infrastructure.IMachineInformation          _machineInformation;
        /// <summary>
        /// Not readonly because the guard event rebuilds these three together; the recording and
        /// maintenance objects both take the current _uploadManager.
        /// </summary>
        private RecordingManager                                            _recordingManager;
        private UploadManager                                               _uploadManager;
        private MaintenanceLogic                                            _maintenanceLogic;
        private readonly Engine.SessionFileHelper                            _sessionFileHelper;
        private readonly Engine.CacheMaintenance                             _cacheMaintenance;
        private readonly Utils.Journal.JournalRecorder                       _journalRecorder;

        /// <summary>
        /// Write-only. It forwards the value to the current RecordingManager, so a RecordingManager
        /// must exist, which holds only once the guard has allowed statistics.
        /// </summary>
        public string TrackerId { set { _trackerId = value; _recordingManager.TrackerId = value; } }

        public UsageStatisticsCore(ConfigurationCore                              configuration,
                                   Common.Sessions.IApplicationInformation        applicationInformation,
                                   Common.Infrastructure.ILogger                 logger,
                                   Common.Infrastructure.ITimer                   timer,
                                   Common.Infrastructure.IFolderStorage           userStorage,
                                   Common.Infrastructure.IMachineInformation      machineInformation,
                                   Common.Infrastructure.IUserInformation         userInformation,
                                   string                                         trackerId,
                                   Common.Infrastructure.ISessionIO               sessionIO,
                                   Common.Infrastructure.INetworkService          networkService,
                                   Common.IStatisticsGuard                        statisticsGuard)
        {
            _logger                 = logger;
            _timer                  = timer;
            _userStorage            = userStorage;
            _logger.Debug("Creating statistics object.");

            _configuration          = configuration;
            _applicationInformation = applicationInformation;
            _machineInformation     = machineInformation;
            _userInformation        = userInformation;
            _trackerId              = trackerId;
            _sessionIO              = sessionIO;
            _networkService         = networkService;


            // Verify throws on a bad application name, which stops construction before any helper
            // or manager exists.
            _logger.Debug("Verifying ConfigurationCore and application information.");
            // Verify parameters
            _applicationInformation.Verify();


            _logger.Debug("Creating objects.");
            // Create objects that everyone needs
            _journalRecorder    = new Utils.Journal.JournalRecorder(_userStorage, _logger);
            // The journal recorder, the session file helper and the cache maintenance are built
            // whatever the guard says, so managers rebuilt after a guard change reuse these same
            // instances.
            _sessionFileHelper  = new Engine.SessionFileHelper(_applicationInformation, _userStorage, _logger, _sessionIO);
            _cacheMaintenance   = new Engine.CacheMaintenance(_configuration, _sessionFileHelper, _logger, _journalRecorder);

            _statisticsGuard = statisticsGuard;

            // A null guard means statistics are always allowed. When they are allowed, the
            // managers are built upload-first, because recording and maintenance both take it, and
            // then a Startup maintenance-and-submission pass runs.
            if (_statisticsGuard == null || _statisticsGuard.CanRecordAndTransmitStatistics)
            {
                _uploadManager      = new UploadManager(_configuration, _applicationInformation, _logger, _sessionFileHelper, _userInformation, _machineInformation, _networkService, _journalRecorder);
                _recordingManager   = new RecordingManager(_uploadManager, _logger, _applicationInformation, 
                                                           _userStorage, _userInformation, _machineInformation, _trackerId, _configuration, 
                                                           _timer, _sessionIO, _journalRecorder);
                _maintenanceLogic   = new Engine.MaintenanceLogic(_configuration, _cacheMaintenance, _uploadManager);

                // Attempt maintenance of local cache, and submit if possible.
                _maintenanceLogic.AttemptMaintenanceAndSubmission(SubmissionTiming.Startup);
            }
            
            // The event is subscribed only when there is a guard; without one, the managers built
            // above are never rebuilt.
            if (_statisticsGuard != null)
                _statisticsGuard.CanRecordAndTransmitStatisticsChanged += StatisticsGuard_CanRecordAndTransmitStatisticsChanged;

            _logger.Debug("Statistics constructor complete.");
        }

        /// <summary>
        /// On allow, new upload, recording and maintenance managers replace the fields, with no
        /// Startup pass. On deny, recording stops first, then a EulaUpload pass submits what is
        /// pending, and then Dispose runs its own Shutdown pass and disposes the upload manager.
        /// </summary>
        private void StatisticsGuard_CanRecordAndTransmitStatisticsChanged(object sender, EventArgs e)
        {
            if (_statisticsGuard.CanRecordAndTransmitStatistics)
            {
                _uploadManager = new UploadManager(_configuration, _applicationInformation, _logger, _sessionFileHelper, _userInformation, _machineInformation, _networkService, _journalRecorder);
                _recordingManager = new RecordingManager(_uploadManager, _logger, _applicationInformation,
                                                         _userStorage, _userInformation, _machineInformation, _trackerId, _configuration,
                                                         _timer, _sessionIO, _journalRecorder);
                _maintenanceLogic = new Engine.MaintenanceLogic(_configuration, _cacheMaintenance, _uploadManager);
            }
            else
            {
                // Stop recording
                _recordingManager.Dispose();

                // Submit updated statistics guard state
                _maintenanceLogic?.AttemptMaintenanceAndSubmission(SubmissionTiming.EulaUpload);

                // Stop submitting
                Dispose();
            }
        }

        /// <summary>
        /// Manual call to submit any submittable sessions to the server. Only to be used 
        /// when ConfigurationCore SubmissionPolicy is specified as ManualSubmission on creation.
        /// </summary>
        public void ManualSubmit()
        {
            // Throws unless the configured policy is ManualSubmission. When the guard denies
            // statistics or no maintenance logic exists, the call does nothing.
            if (_configuration.SubmissionPolicy != SubmissionPolicy.ManualSubmission)
                throw new Exception("If you want to submit manually you must also the submission policy to ManualSubmission.");

            if (_statisticsGuard == null || _statisticsGuard.CanRecordAndTransmitStatistics)
            {
                // Submit now. Verify cache aswell.
                _maintenanceLogic?.AttemptMaintenanceAndSubmission(SubmissionTiming.Manual);
            }
        }

        /// <summary>
        /// Record an event.
        /// </summary>
        public void Record(Common.Sessions.Entry entry)
        {
            // Entries are dropped silently when statistics are denied or when no RecordingManager
            // exists.
            if (_statisticsGuard == null || _statisticsGuard.CanRecordAndTransmitStatistics)
            {
                _recordingManager?.Record(entry);
            }
        }

        /// <summary>
        /// Access timer interface to get time.
        /// </summary>
        public Common.Infrastructure.ITimer Timer => _timer;

        /// <summary>
        /// Reads the level from the configuration on each access; SubmitSynchronously skips all
        /// uploads when it is None.
        /// </summary>
        public Level RecordingLevel => _configuration.RecordingLevel;

        public Common.Infrastructure.IUserInformation UserInformation => _userInformation;

        /// <summary>
        /// Stops recording first, then runs a Shutdown maintenance-and-submission pass while the
        /// upload manager still exists, and last disposes the upload manager, whose Dispose does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            _recordingManager?.Dispose();
            _maintenanceLogic?.AttemptMaintenanceAndSubmission(SubmissionTiming.Shutdown);
            _uploadManager?.Dispose();
        }
    }
}
