/*
 * Declares the four-level logging contract implemented by FileLogger, Log4NetLogger and
 * SerilogLogger.
 */
namespace Tobii.Tech.NETCommon.Logging
{
  using System;

  // ILogger simple Logger Interface
  public interface ILogger
  {
    /// <summary>
    /// Log4NetLogger passes logWrapperType on to log4net, while FileLogger and SerilogLogger ignore
    /// it.
    /// </summary>
    void LogDebug(string message, Exception e = null, Type logWrapperType = null);

    void LogInfo(string message, Exception e = null, Type logWrapperType = null);

    void LogWarning(string message, Exception e = null, Type logWrapperType = null);

    void LogError(string message, Exception e = null, Type logWrapperType = null);
  }
}
