using System;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Utils;
using Tobii.Statistics.Client.Utils.Journal;


namespace Tobii.Statistics.Client.Engine
{
    /// <summary>
    /// Usage Statistics for one application.
    /// </summary>
    public class UsageStatisticsCore : IStatistics, IDisposable
    {
        //Configuration related
        private readonly ConfigurationCore _configuration;
        private readonly IApplicationInformation _applicationInformation;
        private readonly ILogger _logger;
        private readonly ITimer _timer;
        private readonly IFolderStorage _userStorage;
        private readonly IUserInformation _userInformation;
        private readonly ISessionIO _sessionIO;
        private readonly INetworkService _networkService;
        private readonly IMachineInformation _machineInformation;

        //Managing objects
        private readonly RecordingManager _recordingManager;
        private readonly UploadManager _uploadManager;
        private readonly SessionFileHelper _sessionFileHelper;
        private readonly CacheMaintenance _cacheMaintenance;
        private readonly MaintenanceLogic _maintenanceLogic;
        private readonly JournalRecorder _journalRecorder;



        /// <summary>
        /// Create instance of Usage statistics manager for your app.
        /// </summary>
        /// <param name="configuration">Usage statistics configuration</param>
        /// <param name="applicationInformation">Short name for your application</param>
        /// <param name="logger">Logger</param>
        /// <param name="timer">Optional timer (date is important, but timer granularity is less important)</param>
        /// <param name="userStorage">User storage where we keep our preferences and sessions.</param>
        /// <param name="machineInformation">Machine information provider</param>
        /// <param name="userInformation">User information provider</param>
        /// <param name="sessionIO">session data IO</param>
        /// <param name="networkService">Network access and status provider</param>
        public UsageStatisticsCore(ConfigurationCore configuration, IApplicationInformation applicationInformation, ILogger logger, ITimer timer, IFolderStorage userStorage, IMachineInformation machineInformation, IUserInformation userInformation, ISessionIO sessionIO, INetworkService networkService)
        {
            _logger = logger;
            _timer = timer;
            _userStorage = userStorage;

            _logger.Debug("Creating statistics object.");

            //Configuration
            _configuration = configuration;
            _applicationInformation = applicationInformation;
            _machineInformation = machineInformation;
            _userInformation = userInformation;
            _sessionIO = sessionIO;
            _networkService = networkService;

            _logger.Debug("Verifying ConfigurationCore and application information.");
            //Verify configuration
            _applicationInformation.Verify();

            //Setup internal components
            _logger.Debug("Creating objects.");
            // Order matters: the upload manager needs the file helper and journal, recording and
            // maintenance need the upload manager, and the startup submission needs all of them.
            _journalRecorder = new JournalRecorder(_userStorage, logger);
            _sessionFileHelper = new SessionFileHelper(applicationInformation, userStorage, logger, _sessionIO);
            _uploadManager = new UploadManager(_configuration, _applicationInformation, _logger, _sessionFileHelper, userInformation, _machineInformation, _networkService,_journalRecorder);
            _recordingManager = new RecordingManager(_uploadManager, _logger, _applicationInformation, _userStorage, _userInformation, _machineInformation, _configuration, _timer, _sessionIO, _journalRecorder);
            _cacheMaintenance = new CacheMaintenance(_configuration, _sessionFileHelper, _logger, _journalRecorder);
            _maintenanceLogic = new MaintenanceLogic(_configuration, _cacheMaintenance, _uploadManager);
            _maintenanceLogic.AttemptMaintenanceAndSubmission(SubmissionTiming.Startup);
            _logger.Debug("Statistics constructor complete.");
        }

        /// <summary>
        /// Manually submit uploads.
        /// May not return immediately.
        /// </summary>
        public void ManualSubmit()
        {
            // With any other policy, submission happens at startup and shutdown. A manual call
            // with such a policy throws instead of quietly doing nothing.
            if (_configuration.SubmissionPolicy != SubmissionPolicy.ManualSubmission)
            {
                throw new Exception("If you want to submit manually you must also the submission policy to ManualSubmission.");
            }
            _maintenanceLogic.AttemptMaintenanceAndSubmission(SubmissionTiming.Manual);
        }

        /// <summary>
        /// Record statistics.
        /// </summary>
        /// <param name="entry">Session entry to be processed</param>
        public void Record(Entry entry)
        {
            _recordingManager.Record(entry);
        }

        /// <summary>
        /// Get access to the Timer.
        /// </summary>
        public ITimer Timer => _timer;

        /// <summary>
        /// Current recording level.
        /// If recording level is less than the level of incoming entries those entries will be
        /// silently ignored.
        /// </summary>
        public Level RecordingLevel => _configuration.RecordingLevel;


        /// <summary>
        /// User information given from constructor argument
        /// </summary>
        public IUserInformation UserInformation => _userInformation;

        /// <summary>
        /// Submit session to server.
        /// </summary>
        public void Dispose()
        {
            // Recording must be flushed first so the current session's file exists before the
            // shutdown submission lists the files.
            _recordingManager.Dispose(); //Write last to disk
            _maintenanceLogic.AttemptMaintenanceAndSubmission(SubmissionTiming.Shutdown); //Submit and maintenance
            _uploadManager.Dispose();
        }




    }
}
