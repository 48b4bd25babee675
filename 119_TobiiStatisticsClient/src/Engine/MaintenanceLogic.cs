/*
 * Decides from the configured submission policy and the moment of the call whether to run cache
 * maintenance and how to upload. An upload is either synchronous, blocking the caller, or runs in
 * a background thread. Where a branch does both, maintenance runs first, so oversized and
 * unreadable files are removed before submission starts. A timing that a policy does not name does
 * nothing.
 */
namespace Tobii.Statistics.Client.Engine
{
    internal class MaintenanceLogic
    {
        private readonly ConfigurationCore _configuration;
        private readonly CacheMaintenance _cacheMaintenance;
        private readonly UploadManager _uploadManager;

        public MaintenanceLogic(ConfigurationCore configuration, CacheMaintenance cacheMaintenance, UploadManager uploadManager)
        {
            _configuration = configuration;
            _cacheMaintenance = cacheMaintenance;
            _uploadManager = uploadManager;
        }

        public void AttemptMaintenanceAndSubmission(SubmissionTiming timingEvent)
        {
            switch (_configuration.SubmissionPolicy)
            {
                // Acts only at shutdown or on the EULA trigger, and in both cases blocks until the
                // submission call returns.
                case SubmissionPolicy.RightHereRightNow:
                    if (timingEvent == SubmissionTiming.Shutdown)
                    {
                        _cacheMaintenance.Maintain();
                        _uploadManager.SubmitSynchronously();
                    }
                    if (timingEvent == SubmissionTiming.EulaUpload)
                    {
                        _cacheMaintenance.Maintain();
                        _uploadManager.SubmitSynchronously();
                    }
                    break;

                // Startup trims the cache and uploads existing sessions in the background.
                // Shutdown uploads synchronously but skips maintenance.
                case SubmissionPolicy.ThisSessionOnDispose:
                    if (timingEvent == SubmissionTiming.Startup)
                    {
                        _cacheMaintenance.Maintain();
                        _uploadManager.SubmitInThread();
                    }
                    if (timingEvent == SubmissionTiming.Shutdown)
                        _uploadManager.SubmitSynchronously();

                    if (timingEvent == SubmissionTiming.EulaUpload)
                    {
                        _cacheMaintenance.Maintain();
                        _uploadManager.SubmitSynchronously();
                    }
                    break;

                // Nothing happens at startup or shutdown; only an explicit Manual call or the EULA
                // trigger maintains and uploads.
                case SubmissionPolicy.ManualSubmission:
                    if (timingEvent == SubmissionTiming.Manual)
                    {
                        _cacheMaintenance.Maintain();
                        _uploadManager.SubmitSynchronously();
                    }
                    if (timingEvent == SubmissionTiming.EulaUpload)
                    {
                        _cacheMaintenance.Maintain();
                        _uploadManager.SubmitSynchronously();
                    }
                    break;

                // Never uploads, not even on the EULA trigger, but the cache is still trimmed at
                // startup.
                case SubmissionPolicy.NoSubmission:
                    if (timingEvent == SubmissionTiming.Startup)
                        _cacheMaintenance.Maintain();
                    break;

                // This is the default policy set in ConfigurationCore. Startup uploads in a thread
                // so the caller is not held up, while the EULA trigger blocks.
                case SubmissionPolicy.PreviousSessionsOnStartWithinThisProcess:
                    if (timingEvent == SubmissionTiming.Startup)
                    {
                        _cacheMaintenance.Maintain();
                        _uploadManager.SubmitInThread();
                    }

                    if (timingEvent == SubmissionTiming.EulaUpload)
                    {
                        _cacheMaintenance.Maintain();
                        _uploadManager.SubmitSynchronously();
                    }
                    break;
            }
        }
    }
}
