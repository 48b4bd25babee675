namespace Tobii.Tech.NETCommon.Logging
{
  using System;
  using Serilog;

  public class SerilogLogger : ILogger
  {
    private readonly Serilog.ILogger _serilogLogger;

    /// <summary>
    /// Sets the global Log.Logger once, at Debug. AppSettings is read afterwards, so settings there
    /// can change the minimum level and sinks.
    /// </summary>
    static SerilogLogger()
    {
      Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().ReadFrom.AppSettings().CreateLogger();
    }

    /// <summary>
    /// The type is ignored. Every instance takes whatever Log.Logger is at construction, so
    /// replacing Log.Logger later does not affect existing instances.
    /// </summary>
    public SerilogLogger(Type type)
    {
      _serilogLogger = Log.Logger;
    }

    public SerilogLogger(string type)
    {
      _serilogLogger = Log.Logger;
    }

    /// <summary>
    /// Writes a debug message to the log file.
    /// </summary>
    public void LogDebug(string message, Exception e = null, Type logWrapperType = null)
    {
      // The message is passed as a message template, so braces in it are read as placeholders.
      _serilogLogger.Debug(e, message);
    }

    /// <summary>
    /// Writes a info message to the log file as well as the debug information
    /// </summary>
    public void LogInfo(string message, Exception e = null, Type logWrapperType = null)
    {
      if (e == null)
      {
        _serilogLogger.Information(message);
      }
      else
      {
        // Same pattern as log4net: a one-line entry with the exception message, then the full
        // exception at Debug.
        LogInfo(message + " (" + e.Message + ")", logWrapperType: logWrapperType);
        _serilogLogger.Debug(e, message);
      }
    }


    /// <summary>
    /// Writes a warning message to the log file as well as the debug information
    /// </summary>
    public void LogWarning(string message, Exception e = null, Type logWrapperType = null)
    {
      if (e == null)
      {
        _serilogLogger.Warning(message);
      }
      else
      {
        LogWarning(message + " (" + e.Message + ")", logWrapperType: logWrapperType);
        _serilogLogger.Debug(e, message);
      }
    }


    /// <summary>
    /// Writes an error message to the log file as well as the debug information
    /// </summary>
    public void LogError(string message, Exception e = null, Type logWrapperType = null)
    {
      if (e == null)
      {
        _serilogLogger.Error(message);
      }
      else
      {
        LogError(message + " (" + e.Message + ")", logWrapperType: logWrapperType);
        // With an exception, the full exception is logged at Fatal.
        _serilogLogger.Fatal(e, message);
      }
    }
  }
}
