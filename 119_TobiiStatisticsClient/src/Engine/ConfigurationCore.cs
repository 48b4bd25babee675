using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Engine
{
    public class ConfigurationCore
    {
        /// <summary>
        /// Factor used by cache maintenance to allow for how much larger an uncompressed session
        /// file is than what gets sent.
        /// </summary>
        public const float CompressionEstimation = 4.0f;

        /// <summary>
        /// Defaults: record everything, upload previous sessions at startup, flush on every write,
        /// and keep 2 MB per file, 64 MB of cache and 2 MB of journal.
        /// </summary>
        public ConfigurationCore()
        {
            EnableBaserateTracking = true;
            DeveloperSessionToTempDir = false;
            IGuaranteeIWillDispose = false;
            TransmissionThresholdBytes = 2*1024*1024; // send none above this, default = 2mb
            LocalCacheSizeThresholdBytes = 64*1024*1024; // total collected data save, default = 64MB
            JournalSizeBytes = 2 * 1024 * 1024; // 2mb
            RecordingLevel = Level.All;
            UploadURL = "https://api.statistics.example";
            SubmissionPolicy = SubmissionPolicy.PreviousSessionsOnStartWithinThisProcess;
            UploadEveryDay = false;
        }

        // sending and maintenance

        /// <summary>
        ///     Set the upload policy for this session.
        /// </summary>
        public SubmissionPolicy SubmissionPolicy { get; set; }

        /// <summary>
        ///     If this bool is set, it will place all of the sessions in a temp folder, for easy learning and discarding.
        /// </summary>
        public bool DeveloperSessionToTempDir { get; set; }

        /// <summary>
        ///     Size of local files to save before discarding data. This ensured that the host local storage is not affected
        /// </summary>
        public long LocalCacheSizeThresholdBytes { get; set; }

        /// <summary>
        ///     A file size that is to large to be transmitted, this will be deleted as it clogs up the local history.
        /// </summary>
        public long TransmissionThresholdBytes { get; set; }

        /// <summary>
        ///     Max filesize of the journal before rotation and cleaning. This ensures that the host storage is not affected.
        /// </summary>
        public int JournalSizeBytes { get; set; }

        /// <summary>
        ///     Sets the recording level. This allows you to skip collecting vital information when they are not needed. The
        ///     statistics library will compare all new events to this level.
        /// </summary>
        /// <see cref="Level" />
        public Level RecordingLevel { get; set; }


        /// <summary>
        ///     Sets the URL of the upload portion of the service
        /// </summary>
        public string UploadURL { get; set; }

        /// <summary>
        ///     By setting this bool, the caller guarantees disposal and writes are no longer flushed to disk on every entry.
        ///     Avoid use unless needed.
        /// </summary>
        public bool IGuaranteeIWillDispose { get; set; }

        /// <summary>
        ///     By setting this bool, the statistics will identify that a client has performed basic statistic operations. This
        ///     allows to inspect different rates in adoption.
        /// </summary>
        public bool EnableBaserateTracking { get; set; }

        /// <summary>
        ///     If this bool is set, every time the app is using a new day, stats will upload, create a new session and continue
        ///     recording.
        /// </summary>
        public bool UploadEveryDay { get; set; }
    }
}
