namespace Tobii.Tech.NETCommon.Logging.Statistics
{
  using System;

  /// <summary>
  /// Interface for facade providing easy access to and encapsulation of usage statistics recording.
  /// This interface handles setup and destruction of usage statistics, and also forwards
  /// usage statistics calls to the <see cref="IUsageStatistics"/> instance.
  /// </summary>
  public interface IStatisticsRecorder : IRecordAnyStatistics, IDisposable
  {
    /// <summary>
    /// Initializes this instance.
    /// </summary>
    /// <param name="applicationName"></param>
    /// <param name="defaultDatabasePath"></param>
    /// <param name="path"></param>
    void Init(string applicationName, IStatisticsDatabasePath defaultDatabasePath, string path = "");

    /// <summary>
    /// Forward <see cref="StatisticsRecorder.Upload"/>.
    /// </summary>
    void Upload();

    /// <summary>
    /// Forward <see cref="StatisticsRecorder.SetTrackerId"/>.
    /// </summary>
    /// <param name="serialNumber">Number to set.</param>
    void SetTrackerId(string serialNumber);
  }
}
