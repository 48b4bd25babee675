using System;
using System.Text;
using System.Threading.Tasks;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Engine.APIServer;
using Tobii.Statistics.Client.Engine.APIServer.Calls.Session;
using Tobii.Statistics.Client.Utils;
using Tobii.Statistics.Client.Utils.Network;


namespace Tobii.Statistics.Client.Engine
{
    /// <summary>
    /// Helper class to upload the session files in the disk cache.
    /// </summary>
    public sealed class UploadManager : IDisposable
    {
        private readonly ConfigurationCore _configuration;
        private readonly IApplicationInformation _applicationInformation;
        private readonly ILogger _logger;
        private readonly IUserInformation _userInformation;
        private readonly IMachineInformation _machineInformation;
        private readonly INetworkService  _networkService;
        private readonly IJournalRecorder _journalRecorder;

        private readonly SessionFileHelper _sessionFileHelper;
        private readonly Object _submissionLock = new Object();

        public UploadManager(ConfigurationCore configuration, IApplicationInformation applicationInformation, ILogger logger, SessionFileHelper sessionFileHelper, IUserInformation userInformation, IMachineInformation machineInformation, INetworkService networkService, IJournalRecorder journalRecorder)
        {
            _configuration = configuration;
            _applicationInformation = applicationInformation;
            _logger = logger;
            _sessionFileHelper = sessionFileHelper;
            _userInformation = userInformation;
            _machineInformation = machineInformation;
            _networkService = networkService;
            _journalRecorder = journalRecorder;
        }

        /// <summary>
        /// Submits files to the server in a new thread
        /// </summary>
        public void SubmitInThread()
        {
            // Fire-and-forget: the task is not awaited, so exceptions from SubmitSynchronously are
            // not seen by the caller. Overlapping calls are harmless because the submission lock
            // makes extra runs return at once.
            Task.Run(() => SubmitSynchronously());
        }

        /// <summary>
        /// Attempt to upload file
        /// </summary>
        /// <param name="file">file to be uploded</param>
        /// <param name="uploadClient">ApiClient for uploading session</param>
        /// <returns>Outcome of the upload attempt</returns>
        private UploadOutcome AttemptToUploadFile(IFile file, UploadClient uploadClient)
        {
            ISessionFile sessionReadable = null;
            try
            {
                _logger.Debug("Trying to submit " + file.Name);
                // A locked file is most likely the session still being written, so it is skipped
                // and not deleted.
                if (file.IsFileLocked)
                {
                    _logger.Debug("Ignoring because session is in use.");
                    return UploadOutcome.Locked;
                }

                sessionReadable = _sessionFileHelper.Read(file);
                if (sessionReadable == null)
                {
                    _logger.Debug("Deleting session because it can't be read.");
                    file.Delete();
                    return UploadOutcome.Deleted;
                }

                //Get session data
                var sessionHeader = sessionReadable.Header;
                var entries = sessionReadable.Entries();
                // A header or entry list that cannot be read will not improve on a later run, so
                // the file is deleted rather than retried.
                if ((sessionHeader == null) || (entries == null))
                {
                    // Guid.Empty stands in when there is no header to take the session id from.
                    _journalRecorder.Record("submission.error.invalid", sessionHeader != null ? sessionHeader.SessionGuid : Guid.Empty);
                    // The reader is disposed before file.Delete on every path, presumably so the
                    // delete is not blocked by an open handle.
                    sessionReadable.Dispose();
                    _logger.Debug("Deleting session because it has invalid data.");
                    file.Delete();
                    return UploadOutcome.Deleted;
                }

                //Offer server the session
                _journalRecorder.Record("submission.offer", sessionReadable.Header.SessionGuid);
                SessionOfferIncoming result = uploadClient.Offer(sessionHeader, entries);

                //Network or server down
                if (result == null || result.Status != BaseIncoming.IncomingStatus.Ok)
                {
                    _journalRecorder.Record("submission.error.offer", sessionReadable.Header.SessionGuid);
                    sessionReadable.Dispose();
                    
                    var resultrs = result != null ? result.RawJSONString : "Result failed with null";
                    _logger.Debug("Ignoring for the time being since we didn't get a good server connection.");
                    _logger.Debug(resultrs);
                    return UploadOutcome.UploadError;
                }

                //Server is not interested in the session?
                if (result.Command != Commands.Upload)
                {
                    _journalRecorder.Record("submission.discard", sessionReadable.Header.SessionGuid);
                    sessionReadable.Dispose();
                    _logger.Debug("Server asked us to discard the session. Will delete it.");
                    file.Delete();
                    return UploadOutcome.Discarded;
                }

                //Submit
                _journalRecorder.Record("submission.upload", sessionReadable.Header.SessionGuid);
                var json = sessionReadable.JSON;
                var submitResult = uploadClient.SubmitSession(sessionHeader, Encoding.UTF8.GetBytes(json));
                // Only an Ok status deletes the file. Any other status keeps it for a retry and
                // counts toward the failure streak in SubmitSynchronously.
                if (submitResult.Status == BaseIncoming.IncomingStatus.Ok)
                {
                    _journalRecorder.Record("submission.success", sessionReadable.Header.SessionGuid);
                    sessionReadable.Dispose();
                    _logger.Debug("Sucessfully uploaded session. Deleting it.");
                    file.Delete();
                    return UploadOutcome.Uploaded;
                }

                _journalRecorder.Record("submission.error.upload", sessionReadable.Header.SessionGuid);
                sessionReadable.Dispose();
                _logger.Debug("Failed to upload session. Ignoring it for the time being.");
                _logger.Debug(submitResult.RawJSONString);
                return UploadOutcome.UploadError;
            }
            catch (Exception e)
            {
                sessionReadable?.Dispose();
                _logger.Info($"Unable to process file: {file}. Reason: {e.Message}");
            }
            return UploadOutcome.InternalError;
        }

        /// <summary>
        /// Submit session files to the server. Skips a file if it's unable to submit.
        /// Requires server available..
        /// </summary>
        public void SubmitSynchronously()
        {
            // With recording off, nothing is uploaded, including files left over from earlier
            // runs.
            if (_configuration.RecordingLevel == Level.None)
                return;
            var lockWasTaken = false;
            try
            {
                //Only one submission in a thread at a time
                lockWasTaken = System.Threading.Monitor.TryEnter(_submissionLock);
                if (!lockWasTaken)
                {
                    //If we can't lock this method we simply assume that another thread is running this task.
                    //2 threads running this code would just cause overhead since 1 thread will upload all available session files.
                    return;
                }

                //Create upload client
                var uploadClient = new UploadClient(_configuration.UploadURL, _logger, _networkService);

                //Try to upload all our files
                var nFails = 0;
                _logger.Info("Submitting sessions now.");
                // Files are handled one at a time on the calling thread. Each file makes two
                // server calls: an offer and then an upload.
                foreach (var file in _sessionFileHelper.ListSessionFilesForThisApp())
                {
                    var result = AttemptToUploadFile(file, uploadClient);
                    // Only UploadError counts toward the limit. Locked, Deleted, Discarded and
                    // InternalError results all reset the streak to 0.
                    if (result == UploadOutcome.UploadError)
                    {
                        nFails++;
                        //Do not attempt upload of the rest if we failed more than 3 times.
                        // That probably means the server is offline so let's give up. Try again later.
                        if (nFails == 3)
                        {
                            _logger.Warning("Failed 3 sessions in a row, giving up to upload.");
                            return;
                        }
                        continue;
                    }
                    nFails = 0; //Reset failed counter, no more than 3 *in a row*
                }
            }
            finally
            {
                if (lockWasTaken)
                    System.Threading.Monitor.Exit(_submissionLock);
            }
        }

        public void Dispose()
        {
        }


        /// <summary>
        /// Returns without doing anything when base rate tracking is off or developer sessions go
        /// to the temp directory. Otherwise registration runs on a task that is not awaited, so
        /// failures are not reported to the caller.
        /// </summary>
        public void AttemptBaseRateRegistration(SessionManager sessionManager)
        {
            if (!_configuration.EnableBaserateTracking)
            {
                return;
            }
            if (_configuration.DeveloperSessionToTempDir)
            {
                return;
            }

            // This throws at once if UploadURL ends with '/', before any task is started.
            BaserateClient baserateClient = new BaserateClient(
                _configuration.UploadURL,
                _logger,
                _applicationInformation,
                _machineInformation,
                sessionManager,
                _userInformation,
                _networkService
            );
            Task.Run(() => baserateClient.RegisterThisSession());
        }
    }
}
