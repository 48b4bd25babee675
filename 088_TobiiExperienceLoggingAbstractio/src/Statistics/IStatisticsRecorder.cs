using System;

namespace Tobii.Experience.Logging.Abstractions.Statistics
{
    /// <summary>
    /// Disposable, so the owner must dispose it when done.
    /// </summary>
    public interface IStatisticsRecorder : IRecordAnyStatistics, IRecordStatistics, IRecordSessionStatistics, IDisposable
    {
        /// <summary>
        /// Takes the application name, a default database path source and an optional explicit
        /// path.
        /// </summary>
        void Init(string applicationName, IStatisticsDatabasePath defaultDatabasePath, string path = "");

        void Upload();

        /// <summary>
        /// Sets the serial number of the tracker, should only be used on statistics application
        /// </summary>
        void SetTrackerId(string serialNumber);
    }
}
