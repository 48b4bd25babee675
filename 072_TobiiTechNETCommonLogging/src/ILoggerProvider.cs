namespace Tobii.Tech.NETCommon.Logging
{
  using System;

  // Provides ILogger instances and sets the logging level
  public interface ILoggerProvider
  {
    /// <summary>
    /// Implementations may return one shared logger for every type or name.
    /// </summary>
    ILogger GetLogger(Type type);
    ILogger GetLogger(string name);

    void SetLoggingLevelDebug();
    void SetLoggingLevelInfo();
  }
}
