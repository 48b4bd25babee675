using System;

namespace Tobii.QuavaRia.Common
{
    /// <summary>
    /// The different logging levels - if a given level is set, than all labels above are also
    /// logged. I.e. if LogLevel.Warn is set, then both warn, error and fatal are also logged
    /// while ignoring debug and info.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>Logging is disabled.</summary>
        None = 0,
        /// <summary>Only log fatal debugging messages.</summary>
        Fatal = 1,
        /// <summary>Log fatal and error debugging messages.</summary>
        Error = 2,
        /// <summary>Log fatal, error and warn debugging messages.</summary>
        Warn = 3,
        /// <summary>Log fatal, error, warn and info debugging messages.</summary>
        Info = 4,
        /// <summary>Log all debugging messages.</summary>
        Debug = 5,
    };

    /// <summary>
    /// Defines getter and setters for common error reporting methods.
    /// </summary>
    public interface IErrorReportingService : IDisposable
    {
        /// <summary>
        /// Globally sets the logging level - only messages below or at the given level are logged.
        /// </summary>
        LogLevel Level { get; set; }

        /// <summary>
        /// Adds the given logger to this error reporting service.
        /// </summary>
        /// <param name="logger"></param>
        void AddLogger(ILog logger);

        /// <summary>
        /// Removes the given logger from this error reporting service.
        /// </summary>
        /// <param name="logger"></param>
        void RemoveLogger(ILog logger);

        // See <see cref="ILog"/> for documentation regarding below.

        void LogDebug(object message);
        /// <summary>
        /// Each level also has format and exception overloads; the Logarithmic variants exist only
        /// for warn and error.
        /// </summary>
        void LogDebug(object message, Exception exception);
        void LogDebugFormat(string format, params object[] args);
        void LogDebugFormat(Exception exception, string format, params object[] args);
        void LogInfo(object message);
        void LogInfo(object message, Exception exception);
        void LogInfoFormat(string format, params object[] args);
        void LogInfoFormat(Exception exception, string format, params object[] args);
        void LogWarn(object message);
        void LogWarn(object message, Exception exception);
        void LogWarnFormat(string format, params object[] args);
        void LogWarnFormat(Exception exception, string format, params object[] args);
        /// <summary>
        /// Logarithmic variants are listed only for warn and error.
        /// </summary>
        void LogWarnLogarithmic(object message, Exception exception);
        /// <summary>
        /// Unlike the other levels, plain error messages take a string rather than an object.
        /// </summary>
        void LogError(string message);
        void LogError(string message, Exception exception);
        void LogErrorFormat(string format, params object[] args);
        void LogErrorFormat(Exception exception, string format, params object[] args);
        void LogErrorLogarithmic(object message, Exception exception);
        void LogFatal(object message);
        void LogFatal(object message, Exception exception);
        void LogFatalFormat(string format, params object[] args);
        void LogFatalFormat(Exception exception, string format, params object[] args);
    }
}
