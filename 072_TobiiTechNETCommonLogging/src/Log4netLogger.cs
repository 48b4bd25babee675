namespace Tobii.Tech.NETCommon.Logging
{
  using log4net;
  using log4net.Config;
  using log4net.Core;
  using System;
  public sealed class Log4NetLogger : ILogger
  {
    private readonly Type _type;

    private readonly ILog _l4NLogger;
    /// <summary>
    /// Runs once per AppDomain before the first logger is made, loading log4net settings from the
    /// application config.
    /// </summary>
    static Log4NetLogger()
    {
      XmlConfigurator.Configure();
    }

    public Log4NetLogger(Type type)
    {
      _type = type;
      _l4NLogger = LogManager.GetLogger(type);
    }

    /// <summary>
    /// _type stays null here, so calls without logWrapperType pass null as the stack boundary type.
    /// </summary>
    public Log4NetLogger(string name)
    {
      _l4NLogger = LogManager.GetLogger(name);
    }

    /// <summary>
    /// Writes a debug message to the log file.
    /// </summary>
    public void LogDebug(string message, Exception e = null, Type logWrapperType = null)
    {
      // log4net uses this type as the caller stack boundary, skipping its frames when it works out
      // the logging location.
      _l4NLogger.Logger.Log(logWrapperType ?? _type, Level.Debug, message, e);
    }

    /// <summary>
    /// Writes a info message to the log file as well as the debug information
    /// </summary>
    public void LogInfo(string message, Exception e = null, Type logWrapperType = null)
    {
      if (e == null)
      {
        _l4NLogger.Logger.Log(logWrapperType ?? _type, Level.Info, message, null);
      }
      else
      {
        // Recurses once with no exception: first a one-line entry with the exception message at
        // Info, then the full exception at Debug.
        LogInfo(message + " (" + e.Message + ")", logWrapperType: logWrapperType);
        _l4NLogger.Logger.Log(logWrapperType ?? _type, Level.Debug, message, e);
      }
    }


    /// <summary>
    /// Writes a warning message to the log file as well as the debug information
    /// </summary>
    public void LogWarning(string message, Exception e = null, Type logWrapperType = null)
    {
      if (e == null)
      {
        _l4NLogger.Logger.Log(logWrapperType ?? _type, Level.Warn, message, null);
      }
      else
      {
        LogWarning(message + " (" + e.Message + ")", logWrapperType: logWrapperType);
        _l4NLogger.Logger.Log(logWrapperType ?? _type, Level.Debug, message, e);
      }
    }


    /// <summary>
    /// Writes an error message to the log file as well as the debug information
    /// </summary>
    public void LogError(string message, Exception e = null, Type logWrapperType = null)
    {
      if (e == null)
      {
        _l4NLogger.Logger.Log(logWrapperType ?? _type, Level.Error, message, null);
      }
      else
      {
        LogError(message + " (" + e.Message + ")", logWrapperType: logWrapperType);
        // With an exception, the full exception is logged at Fatal, not Error.
        _l4NLogger.Logger.Log(logWrapperType ?? _type, Level.Fatal, message, e);
      }
    }
  }
}
