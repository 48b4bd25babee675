using System;
using System.Collections.Generic;
using System.Threading;

namespace Tobii.QuavaRia.Common.Logging
{
    // ReSharper disable once ClassNeverInstantiated.Global
    /// <summary>
    /// Object to use for logging.
    /// </summary>
    public sealed class ErrorReportingService : IErrorReportingService
    {
        private readonly List<ILog> _loggers = new List<ILog>();
        private readonly object _lockObject = new object();
        private readonly IDictionary<object, int> _logarithmicLogEntries = new Dictionary<object, int>();
        private readonly object _logarithmicLogEntriesLock = new object();
        private bool _disposed;
        private LogLevel _logLevel = LogLevel.Info;

        /// <summary>
        /// Gets or sets the log level for the log object. If this is set to Info, Warn/Error/Fatal will be logged.
        /// </summary>
        public LogLevel Level
        {
            get { return _logLevel; }
            set { _logLevel = value; }
        }

        /// <summary>
        /// Adds a logger to this logging object.
        /// </summary>
        /// <param name="logger">The logger to add.</param>
        public void AddLogger(ILog logger)
        {
            if (logger == null)
                throw new ArgumentNullException("logger");
            
            lock (_lockObject)
            {
                _loggers.Add(logger);
            }
        }

        /// <summary>
        /// Removes a logger from this logging object.
        /// </summary>
        /// <param name="logger">The logger to remove.</param>
        public void RemoveLogger(ILog logger)
        {
            if (logger == null)
                throw new ArgumentNullException("logger");

            lock (_lockObject)
            {
                _loggers.Remove(logger);
            }
        }

        /// <summary>
        /// Log a message with debug log level.
        /// </summary>
        /// <param name="message">Message to log.</param>
        public void LogDebug(object message)
        {
            LogDebug(message, null);
        }

        /// <summary>
        /// Log a message and exception with debug log level.
        /// </summary>
        /// <param name="message">Message to log.</param>
        /// <param name="exception">Exception to log.</param>
        public void LogDebug(object message, Exception exception)
        {
            if (IsLogLevelEnabled(LogLevel.Debug))
            {
                lock (_lockObject)
                {
                    foreach (var logger in _loggers)
                    {
                        logger.Debug(AppendThreadId(message), exception);
                    }
                }
            }
        }

        /// <summary>
        /// Log a formatted message with debug log level using the string.Format method. 
        /// </summary>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An Object array containing zero or more objects to format.</param>
        public void LogDebugFormat(string format, params object[] args)
        {
            LogDebug(string.Format(format, args), null);
        }

        /// <summary>
        /// Log a formatted message and exception with debug log level using the string.Format method. 
        /// </summary>
        /// <param name="exception">Exception to log.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An Object array containing zero or more objects to format.</param>
        public void LogDebugFormat(Exception exception, string format, params object[] args)
        {
            LogDebug(string.Format(format, args), exception);
        }

        /// <summary>
        /// Log a message with info log level.
        /// </summary>
        /// <param name="message">Message to log.</param>
        public void LogInfo(object message)
        {
            LogInfo(message, null);
        }

        /// <summary>
        /// Log a message and exception with info log level.
        /// </summary>
        /// <param name="message">Message to log.</param>
        /// <param name="exception">Exception to log.</param>
        public void LogInfo(object message, Exception exception)
        {
            if (IsLogLevelEnabled(LogLevel.Info))
            {
                lock (_lockObject)
                {
                    foreach (var logger in _loggers)
                    {
                        logger.Info(AppendThreadId(message), exception);
                    }
                }
            }
        }

        /// <summary>
        /// Log a formatted message with info log level using the string.Format method. 
        /// </summary>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An Object array containing zero or more objects to format.</param>
        public void LogInfoFormat(string format, params object[] args)
        {
            LogInfo(string.Format(format, args));
        }

        /// <summary>
        /// Log a formatted message and exception with info log level using the string.Format method. 
        /// </summary>
        /// <param name="exception">Exception to log.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An Object array containing zero or more objects to format.</param>
        public void LogInfoFormat(Exception exception, string format, params object[] args)
        {
            LogInfo(string.Format(format, args), exception);
        }

        /// <summary>
        /// Log a message with warn log level.
        /// </summary>
        /// <param name="message">Message to log.</param>
        public void LogWarn(object message)
        {
            LogWarn(message, null);
        }

        /// <summary>
        /// Log a message and exception with warn log level.
        /// </summary>
        /// <param name="message">Message to log.</param>
        /// <param name="exception">Exception to log.</param>
        public void LogWarn(object message, Exception exception)
        {
            if (IsLogLevelEnabled(LogLevel.Warn))
            {
                lock (_lockObject)
                {
                    foreach (var logger in _loggers)
                    {
                        logger.Warn(AppendThreadId(message), exception);
                    }
                }
            }
        }

        /// <summary>
        /// Log a formatted warning message using the string.Format method. 
        /// </summary>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An Object array containing zero or more objects to format.</param>
        public void LogWarnFormat(string format, params object[] args)
        {
            LogWarn(string.Format(format, args));
        }

        /// <summary>
        /// Log a formatted warning message and exception using the string.Format method. 
        /// </summary>
        /// <param name="exception">Exception to log.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An Object array containing zero or more objects to format.</param>
        public void LogWarnFormat(Exception exception, string format, params object[] args)
        {
            LogWarn(string.Format(format, args), exception);
        }

        /// <summary>
        /// Log a message with warn log level, but nicely distributed with powers of 10.
        /// Useful when messages are just informative and not used for debugging.
        /// </summary>
        /// <param name="message">Message to log.</param>
        /// <param name="exception">Exception to log.</param>
        public void LogWarnLogarithmic(object message, Exception exception)
        {
            LogLogarithmic(message, exception, LogWarn);
        }

        /// <summary>
        /// Log just a message with error log level.
        /// </summary>
        public void LogError(string message)
        {
            LogError(message, null);
        }

        /// <summary>
        /// Log a message and exception with error log level.
        /// </summary>
        /// <param name="message">Message to log.</param>
        /// <param name="exception">Exception to log.</param>
        public void LogError(string message, Exception exception)
        {
            if (IsLogLevelEnabled(LogLevel.Error))
            {
                lock (_lockObject)
                {
                    foreach (var logger in _loggers)
                    {
                        logger.Error(AppendThreadId(message), exception);
                    }
                }
            }
        }

        /// <summary>
        /// Log a formatted error message using the string.Format method.
        /// </summary>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An Object array containing zero or more objects to format.</param>
        public void LogErrorFormat(string format, params object[] args)
        {
            LogError(string.Format(format, args));
        }

        /// <summary>
        /// Log a formatted error message and exception using the string.Format method.
        /// </summary>
        /// <param name="exception">Exception to log.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An Object array containing zero or more objects to format.</param>
        public void LogErrorFormat(Exception exception, string format, params object[] args)
        {
            LogError(string.Format(format, args), exception);
        }

        /// <summary>
        /// Logs a message and exception with error log level, but nicely distributed with powers of 10.
        /// </summary>
        public void LogErrorLogarithmic(object message, Exception exception)
        {
            LogLogarithmic(message, exception, LogError);
        }

        /// <summary>
        /// Log just a message with fatal log level.
        /// </summary>
        public void LogFatal(object message)
        {
            LogFatal(message, null);
        }

        /// <summary>
        /// Log a message and exception with fatal log level.
        /// </summary>
        /// <param name="message">Message to log.</param>
        /// <param name="exception">Exception to log.</param>
        public void LogFatal(object message, Exception exception)
        {
            if (IsLogLevelEnabled(LogLevel.Fatal))
            {
                lock (_lockObject)
                {
                    foreach (var logger in _loggers)
                    {
                        logger.Fatal(AppendThreadId(message), exception);
                    }
                }
            }
        }

        /// <summary>
        /// Log a formatted fatal error message using the string.Format method.
        /// </summary>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An Object array containing zero or more objects to format.</param>
        public void LogFatalFormat(string format, params object[] args)
        {
            LogFatal(string.Format(format, args));
        }

        /// <summary>
        /// Log a formatted error message and exception.
        /// </summary>
        /// <param name="exception">Exception to log.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An Object array containing zero or more objects to format.</param>
        public void LogFatalFormat(Exception exception, string format, params object[] args)
        {
            LogFatal(string.Format(format, args), exception);
        }

        private void LogLogarithmic(object message, Exception exception, LogDelegate logMethod)
        {
            object key = message;

            if (exception != null)
            {
                key += exception.Message + exception.StackTrace;
            }

            lock (_logarithmicLogEntriesLock)
            {
                if (_logarithmicLogEntries.ContainsKey(key))
                {
                    _logarithmicLogEntries[key]++;
                    int iteration = _logarithmicLogEntries[key];

                    double log = Math.Log10(iteration);
                    if (Math.Round((decimal)log, 0) == (decimal)log)
                    {
                        logMethod.Invoke(message + " (x" + iteration + ")", exception);
                    }
                    else
                    {
                        LogDebug(message, exception);
                    }
                }
                else
                {
                    _logarithmicLogEntries.Add(key, 1);
                    logMethod(Convert.ToString(message), exception);
                }
            }
        }

        private static string AppendThreadId(object message)
        {
            return string.Format("{0} (Thread {1})", message, Thread.CurrentThread.ManagedThreadId);
        }

        private bool IsLogLevelEnabled(LogLevel level)
        {
            return _logLevel >= level;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            lock (_lockObject)
            {
                if (_disposed)
                    return;

                // Dispose all the loggers.
                foreach (ILog logger in _loggers)
                {
                    logger.Dispose();
                }
                
                _loggers.Clear();

                _disposed = true;
            }
        }

        private delegate void LogDelegate(string message, Exception exception);
    }
}
