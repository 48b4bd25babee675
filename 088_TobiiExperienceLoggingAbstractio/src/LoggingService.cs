/*
 * Sends log calls from anywhere to loggers from one provider, held in a static field. Init sets
 * that provider, and every later log call asks it for a logger by type or name. Before Init, or
 * after Init(null), log calls go to a new DebugLogger, so the messages reach the empty level
 * methods.
 */
using System;

namespace Tobii.Experience.Logging.Abstractions
{
    public static class LoggingService
    {
        private static readonly Type ThisDeclaringType = typeof(LoggingService);
        
        /// <summary>
        /// Shared by all callers in the process. Each call to Init replaces it, and a null value
        /// makes IsInitialized false again.
        /// </summary>
        private static ILoggerProvider _loggerFactory;

        public static bool IsInitialized => _loggerFactory != null;

        public static void Init(ILoggerProvider loggerFactory)
        {
            _loggerFactory = loggerFactory;
        }

        public static ILoggerProvider GetLoggerProvider()
        {
            return _loggerFactory;
        }

        /// <summary>
        /// When a caller passes no wrapper type, LoggingService is used. Calls through
        /// LogExtensions arrive with LogExtensions already set, so the ?? keeps that value.
        /// </summary>
        public static void LogDebug(Type type, string message, Exception e = null, Type logWrapperType = null)
        {
            GetLogger(type).LogDebug(message, e, logWrapperType ?? ThisDeclaringType);
        }

        /// <summary>
        /// The generic overloads pass no wrapper type, so LoggingService becomes the wrapper type,
        /// and typeof(T) picks the logger.
        /// </summary>
        public static void LogDebug<T>(string message, Exception e = null)
        {
            LogDebug(typeof(T), message, e);
        }

        public static void LogInfo(Type type, string message, Exception e = null, Type logWrapperType = null)
        {
            GetLogger(type).LogInfo(message, e, logWrapperType ?? ThisDeclaringType);
        }

        public static void LogInfo<T>(string message, Exception e = null)
        {
            LogInfo(typeof(T), message, e);
        }

        public static void LogWarning(Type type, string message, Exception e = null, Type logWrapperType = null)
        {
            GetLogger(type).LogWarning(message, e, logWrapperType ?? ThisDeclaringType);
        }

        public static void LogWarning<T>(string message, Exception e = null)
        {
            LogWarning(typeof(T), message, e);
        }

        public static void LogError(Type type, string message, Exception e = null, Type logWrapperType = null)
        {
            GetLogger(type).LogError(message, e, logWrapperType ?? ThisDeclaringType);
        }

        public static void LogError<T>(string message, Exception e = null)
        {
            LogError(typeof(T), message, e);
        }

        /// <summary>
        /// Without a provider, each call builds a fresh DebugLogger. With a provider, the choice of
        /// logger is left entirely to the provider.
        /// </summary>
        public static ILogger GetLogger(Type type)
        {
            if (!IsInitialized)
            {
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

        /// <summary>
        /// Init must have set a provider first. If the field is null, this call throws
        /// NullReferenceException; it does not fall back the way GetLogger does.
        /// </summary>
        public static void SetLoggingLevelDebug()
        {
            _loggerFactory.SetLoggingLevelDebug();
        }

        public static void SetLoggingLevelInfo()
        {
            _loggerFactory.SetLoggingLevelInfo();
        }
    }
}
