using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Engine
{
    public class ConfigurationCore
    {
        /// <summary>
        /// Assumed ratio between raw and compressed session size.
        /// </summary>
        public const float CompressionEstimation = 4;

        public ConfigurationCore()
        {
            EnableBaserateTracking = true;
            DeveloperSessionToTempDir = false;
            IGuaranteeIWillDispose = false;
            // Also used by cache maintenance: files above four times this value are deleted.
            TransmissionThresholdBytes = 2*1024*1024; //2MB of UTF8 gzip to be uploaded to the webserver
            LocalCacheSizeThresholdBytes = 64*1024*1024; //64MB of Session files on the local hdd
            JournalSizeBytes = 2*1024*1024;
            RecordingLevel = Level.All;
            UploadURL = "https://api.statistics.example";
            SubmissionPolicy = SubmissionPolicy.PreviousSessionsOnStartWithinThisProcess;
            UploadEveryDay = false;
        }

        public SubmissionPolicy SubmissionPolicy { get; set; }
        public bool DeveloperSessionToTempDir { get; set; }

        /// <summary>
        /// This value represents the maximum size before the statistics client tries to delete old files.
        /// </summary>
        public long LocalCacheSizeThresholdBytes { get; set; }

        /// <summary>
        /// This value represents the file size that should be reached before the statistics client tries to transmit it.
        /// </summary>
        public long TransmissionThresholdBytes { get; set; }

        /// <summary>
        /// Size in bytes.
        /// </summary>
        public int JournalSizeBytes { get; set; }

        public Level RecordingLevel { get; set; }
        public string UploadURL { get; set; }
        /// <summary>
        /// When false, every write is flushed so data survives an undisposed client.
        /// </summary>
        public bool IGuaranteeIWillDispose { get; set; }
        public bool EnableBaserateTracking { get; set; }
        public bool UploadEveryDay { get; set; }
    }
}
