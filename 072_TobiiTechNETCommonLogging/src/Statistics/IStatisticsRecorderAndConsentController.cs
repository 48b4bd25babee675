namespace Tobii.Tech.NETCommon.Logging.Statistics
{
  /// <summary>
  /// Facade providing easy access to and encapsulation of usage statistics recording.
  /// This class handles setup and destruction of usage statistics, and also forwards
  /// usage statistics calls to the <see cref="IUsageStatistics"/> instance.
  /// </summary>
  public interface IStatisticsRecorderAndConsentController : IStatisticsRecorder
  {
    /// <summary>
    /// Get statistics value
    /// </summary>
    /// <returns>bool</returns>
    bool GetAllowStatistics();

    /// <summary>
    /// Set statistics value
    /// </summary>
    /// <param name="value">bool</param>
    /// <returns>bool</returns>
    bool SetAllowStatistics(bool value);
  }
}
