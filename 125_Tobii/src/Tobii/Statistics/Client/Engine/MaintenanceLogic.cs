/*
 * Chooses what a timing event triggers under the configured submission policy: cache maintenance,
 * an upload, both, or nothing. Where both run, maintenance comes first, so the upload works on the
 * pruned cache. Any policy without its own case, and any timing event a case does not test for,
 * does nothing.
 */
namespace Tobii.Statistics.Client.Engine
{
    internal class MaintenanceLogic
    {
        private readonly ConfigurationCore _configuration;
        private readonly CacheMaintenance _cacheMaintenance;
        private readonly UploadManager _uploadManager;

        public MaintenanceLogic(
            ConfigurationCore configuration,
            CacheMaintenance cacheMaintenance,
            UploadManager uploadManager)
        {
            _configuration = configuration;
            _cacheMaintenance = cacheMaintenance;
            _uploadManager = uploadManager;
        }

        public void AttemptMaintenanceAndSubmission(SubmissionTiming timingEvent)
        {
            switch (_configuration.SubmissionPolicy)
            {
                default:
                    break; //=== Leave the data in peace. User Manages it ===
                // Maintenance runs on start only; this policy never uploads.
                case SubmissionPolicy.NoSubmission:
                    if (timingEvent == SubmissionTiming.Start)
                    {
                        _cacheMaintenance.Maintain();
                    }
                    break;
                // Work happens only at shutdown, and the caller waits for the synchronous upload.
                case SubmissionPolicy.RightHereRightNow:
                    if (timingEvent == SubmissionTiming.Shutdown)
                    {
                        //=== if the user wants us to send it right here ===
                        _cacheMaintenance.Maintain();
                        _uploadManager.SubmitSynchronously();
                    }
                    break;
                // The only policy that acts on two events: a background upload at start, then a
                // synchronous one at shutdown without a second maintenance pass.
                case SubmissionPolicy.ThisSessionOnDispose:
                    if (timingEvent == SubmissionTiming.Start)
                    {
                        //=== Launch a thread that will submit in background ===
                        _cacheMaintenance.Maintain();
                        _uploadManager.SubmitInThread();
                    }

                    if (timingEvent == SubmissionTiming.Shutdown)
                    {
                        //=== DO find all files related to this session and sent them ===
                        _uploadManager.SubmitSynchronously();
                    }
                    break;
                case SubmissionPolicy.ManualSubmission:
                    if (timingEvent == SubmissionTiming.Manual)
                    {
                        //=== DO find all files related to this session and sent them ===
                        _cacheMaintenance.Maintain();
                        _uploadManager.SubmitSynchronously();
                    }
                    break;
                // This is the default policy set in ConfigurationCore; its upload is started
                // through SubmitInThread rather than run synchronously.
                case SubmissionPolicy.PreviousSessionsOnStartWithinThisProcess:
                    if (timingEvent == SubmissionTiming.Start)
                    {
                        //=== DO cleanup all sessions ===
                        _cacheMaintenance.Maintain();
                        _uploadManager.SubmitInThread();
                    }
                    break;
            }
        }
    }
}
