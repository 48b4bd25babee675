namespace Tobii.Tech.NETCommon.Logging.Statistics
{
  // Used for usage statistics library Dependency Injection 
  using Tobii.Statistics;
  public interface IUsageStatisticsFactory
  {
    /// <summary>
    /// StatisticsRecorder.Init does not pass encrypted, so it gets the default, true.
    /// </summary>
    IUsageStatistics CreateUsageStatisticsForApplication(string applicationName, IStatisticsDatabasePath defaultDatabasePath, bool encrypted = true, string path = "");
  }
}
