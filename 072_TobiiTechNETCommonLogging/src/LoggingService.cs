/*
 * Routes log calls through a process-wide ILoggerProvider that Init sets, and falls back to a new
 * DebugLogger while no provider is set. Each static Log method fetches a logger for the given type
 * and passes LoggingService itself as the wrapper type unless the caller supplies one.
 */
namespace Tobii.Tech.NETCommon.Logging
{
  using System;

  public static class LoggingService
  {
    private static ILoggerProvider _loggerFactory;
    readonly static Type ThisDeclaringType = typeof(LoggingService);

    public static bool IsInitialized
    {
      get { return _loggerFactory != null; }
    }

    public static void Init(ILoggerProvider loggerFactory)
    {
      // Replaces any earlier provider; passing null returns the service to the DebugLogger
      // fallback.
      _loggerFactory = loggerFactory;
    }

    public static ILoggerProvider GetLoggerProvider()
    {
      return _loggerFactory;
    }

    public static void LogDebug(Type type, string message, Exception e = null, Type logWrapperType = null)
    {
      // A null logWrapperType becomes ThisDeclaringType, so Log4NetLogger receives LoggingService
      // instead of falling back to its own stored type.
      GetLogger(type).LogDebug(message, e, logWrapperType == null ? ThisDeclaringType : logWrapperType);
    }

    public static void LogDebug<T>(string message, Exception e = null)
    {
      // The generic overloads pass no wrapper type, so they also end up with ThisDeclaringType.
      LogDebug(typeof(T), message, e);
    }

    public static void LogInfo(Type type, string message, Exception e = null, Type logWrapperType = null)
    {
      GetLogger(type).LogInfo(message, e, logWrapperType == null ? ThisDeclaringType : logWrapperType);
    }

    public static void LogInfo<T>(string message, Exception e = null)
    {
      LogInfo(typeof(T), message, e);
    }

    public static void LogWarning(Type type, string message, Exception e = null, Type logWrapperType = null)
    {
      GetLogger(type).LogWarning(message, e, logWrapperType == null ? ThisDeclaringType : logWrapperType);
    }

    public static void LogWarning<T>(string message, Exception e = null)
    {
      LogWarning(typeof(T), message, e);
    }

    public static void LogError(Type type, string message, Exception e = null, Type logWrapperType = null)
    {
      GetLogger(type).LogError(message, e, logWrapperType == null ? ThisDeclaringType : logWrapperType);
    }

    public static void LogError<T>(string message, Exception e = null)
    {
      LogError(typeof(T), message, e);
    }

    public static ILogger GetLogger(Type type)
    {
      if (!IsInitialized)
      {
        // A fresh DebugLogger is built on every call before Init; nothing is cached.
        return new DebugLogger();
      }

      return _loggerFactory.GetLogger(type);
    }

    public static ILogger GetLogger(string name)
    {
      if (!IsInitialized)
      {
        return new DebugLogger();
      }

      return _loggerFactory.GetLogger(name);
    }

    public static void SetLoggingLevelDebug()
    {
      // Requires Init to have run first; with no provider this call throws NullReferenceException.
      _loggerFactory.SetLoggingLevelDebug();
    }

    public static void SetLoggingLevelInfo()
    {
      _loggerFactory.SetLoggingLevelInfo();
    }
  }
}
