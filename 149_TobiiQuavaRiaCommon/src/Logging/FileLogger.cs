using System;
using System.Diagnostics;
using System.IO;

namespace Tobii.QuavaRia.Common.Logging
{
    /// <summary>
    /// File logger.
    /// A lot of care is taken to not throw exceptions from the file logging operations.
    /// Failures to write the log file are reported through tracing.
    /// </summary>
    public sealed class FileLogger : ILog, IDisposable
    {
        /// <summary>
        /// Set only by Initialize; every log method throws InvalidOperationException until then.
        /// </summary>
        private bool _initialized;
        private const string LoggingNameSpace = "Tobii.QuavaRia.Common.Logging";
        /// <summary>
        /// A type name containing this text is skipped when looking for the calling module.
        /// </summary>
        private const string ErrorReportingService = "ErrorReportingService";
        private const string DiagnosticsNameSpace = "System.Diagnostics";

        private string _applicationName = string.Empty;
        private string _applicationVersion = string.Empty;
        private string _logFolder = string.Empty;

        private const string DebugEntry = "DEBUG";
        private const string InfoEntry = "INFO";
        private const string WarningEntry = "WARNING";
        private const string ErrorEntry = "ERROR";
        private const string FatalEntry = "FATAL";
        /// <summary>
        /// Milliseconds to wait for the writer lock. On timeout the entry is sent to Trace instead
        /// of the file.
        /// </summary>
        private const int LockTimeout = 100;
        private readonly System.Threading.ReaderWriterLock _lock = new System.Threading.ReaderWriterLock();

        /// <summary>
        /// Constructor.
        /// </summary>
        public FileLogger()
        {
        }

        /// <summary>
        /// Constructor with settings. Logger settings must not be changed after construction.
        /// </summary>
        /// <param name="applicationName">The application name.</param>
        /// <param name="applicationVersion">The applicationd version.</param>
        /// <param name="logFolder">The log folder.</param>
        public FileLogger(string applicationName, string applicationVersion, string logFolder)
        {
            // Writes the session header right away, so the folder must already be usable.
            Initialize(applicationName, applicationVersion, logFolder);
        }

        /// <summary>
        /// Dispose logger.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Initializes the specified application name.
        /// </summary>
        /// <param name="applicationName">The application name.</param>
        /// <param name="applicationVersion">The application version.</param>
        /// <param name="logFolder">The log folder.</param>
        public void Initialize(string applicationName, string applicationVersion, string logFolder)
        {
            // Settings may be replaced by calling Initialize again; every call writes a new
            // header.
            _applicationName = applicationName;
            _applicationVersion = applicationVersion;
            _logFolder = logFolder;

            _initialized = true;

            WriteToLog(GetFormatHeader());
        }

        /// <summary>
        /// Log a debug message with an exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public void Debug(object message, Exception exception)
        {
            // Throwing here goes against the no-throw intent of the class, so callers must
            // initialize first.
            if (!_initialized)
            {
                throw new InvalidOperationException("File logger not initialized");
            }

            if (exception == null)
            {
                WriteToLog(GetFormatLogEntry(FileLogger.DebugEntry, Convert.ToString(message)));
            }
            else
            {
                WriteToLog(GetFormatLogEntry(FileLogger.DebugEntry, Convert.ToString(message), exception));
            }
        }

        /// <summary>
        /// Log an info message with an exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public void Info(object message, Exception exception)
        {
            if (!_initialized)
            {
                throw new InvalidOperationException("File logger not initialized");
            }

            if (exception == null)
            {
                WriteToLog(GetFormatLogEntry(FileLogger.InfoEntry, Convert.ToString(message)));
            }
            else
            {
                WriteToLog(GetFormatLogEntry(FileLogger.InfoEntry, Convert.ToString(message), exception));
            }
        }

        /// <summary>
        /// Log a warning message with an exception.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public void Warn(object message, Exception exception)
        {
            if (!_initialized)
            {
                throw new InvalidOperationException("File logger not initialized");
            }

            if (exception == null)
            {
                WriteToLog(GetFormatLogEntry(FileLogger.WarningEntry, Convert.ToString(message)));
            }
            else
            {
                WriteToLog(GetFormatLogEntry(FileLogger.WarningEntry, Convert.ToString(message), exception));
            }
        }

        /// <summary>
        /// Log an error message with an exception.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public void Error(object message, Exception exception)
        {
            if (!_initialized)
            {
                throw new InvalidOperationException("File logger not initialized");
            }

            if (exception == null)
            {
                WriteToLog(GetFormatLogEntry(FileLogger.ErrorEntry, Convert.ToString(message)));
            }
            else
            {
                WriteToLog(GetFormatLogEntry(FileLogger.ErrorEntry, Convert.ToString(message), exception));
            }
        }

        /// <summary>
        /// Log a fatal error with an exception.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public void Fatal(object message, Exception exception)
        {
            if (!_initialized)
            {
                throw new InvalidOperationException("File logger not initialized");
            }

            if (exception == null)
            {
                WriteToLog(GetFormatLogEntry(FileLogger.FatalEntry, Convert.ToString(message)));
            }
            else
            {
                WriteToLog(GetFormatLogEntry(FileLogger.FatalEntry, Convert.ToString(message), exception));
            }
        }

        /// <summary>
        /// Write a string to log file.
        /// </summary>
        /// <param name="msg"></param>
        private void WriteToLog(string msg)
        {
            // Any failure, including a lock timeout, is reported only through Trace.
            try
            {
                // The writer lock serializes writes from threads in this process only; other
                // processes are not covered.
                _lock.AcquireWriterLock(LockTimeout);
                // The file is opened and closed for each entry, so a date change moves to a new
                // daily file without any reset.
                using (StreamWriter writer = new StreamWriter(File.Open(GetLogFileName(), FileMode.Append, FileAccess.Write)))
                {
                    // Append mode already puts the stream at the end; the seek is harmless.
                    writer.BaseStream.Seek(0, SeekOrigin.End);
                    writer.Write(msg);
                }
            }
            catch
            {
                Trace.TraceError("FileLogger: Could not write logfile");
                Trace.TraceInformation(msg);
            }
            finally
            {
                // Release only when the lock was taken, since a timed-out acquire holds nothing.
                if (_lock.IsWriterLockHeld)
                {
                    _lock.ReleaseWriterLock();
                }
            }
        }

        /// <summary>
        /// Finds the first stack frame outside logging, error reporting and diagnostics types, and
        /// names it as the source module.
        /// </summary>
        private string GetFormatLogEntry(string level, string message)
        {
            string moduleInfo = string.Empty;
            StackTrace sTrace = new StackTrace();

            for (int i = 0; i < sTrace.FrameCount; i++)
            {
                // ReflectedType is null for dynamic or global methods, so such a frame throws
                // here; the exception reaches the caller because this runs before WriteToLog.
                string currentSource = sTrace.GetFrame(i).GetMethod().ReflectedType.FullName;
                if (!currentSource.Contains(FileLogger.LoggingNameSpace) && !currentSource.Contains(FileLogger.ErrorReportingService) && !currentSource.Contains(FileLogger.DiagnosticsNameSpace))
                {
                    moduleInfo = sTrace.GetFrame(i).GetMethod().ReflectedType.FullName;
                    break;
                }
            }

            // Unnamed threads show their managed id, for example "Thread ID=7".
            var threadName = System.Threading.Thread.CurrentThread.Name ?? string.Format("Thread ID={0}", System.Threading.Thread.CurrentThread.ManagedThreadId);

            // Each entry starts with a newline, for example "[2024-01-05 13:04:05.123] [INFO]
            // [Main] [App.Program] text".
            return string.Format("{0}[{1:yyyy-MM-dd HH:mm:ss.fff}] [{2}] [{3}] [{4}] {5}", Environment.NewLine, DateTime.Now, level, threadName, moduleInfo, message);
        }

        /// <summary>
        /// Gets the string representation of the log entry.
        /// </summary>
        /// <param name="level">The log entry type. (Can be: Debug, Info, Warn, Error, Fatal)</param>
        /// <param name="message">The message.</param>
        /// <param name="e">The exception.</param>
        /// <returns>The string to be logged.</returns>
        private string GetFormatLogEntry(string level, string message, Exception e)
        {
            // The outer exception first, then each inner exception in order, each with its own
            // stack trace.
            string exception = ( e.GetType() + ": " + e.Message + Environment.NewLine + e.StackTrace);

            for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
            {
                exception += Environment.NewLine + inner.GetType() + ": " + inner.Message + Environment.NewLine + inner.StackTrace;
            }

            return string.Format("{0}{1}{2}", GetFormatLogEntry(level, message), Environment.NewLine, exception);
        }

        private string GetFormatHeader()
        {
            // Two blank lines separate sessions within the same daily file.
            return string.Format("{0}{0}[LOG SESSION STARTED {1}, {2} {3}]{0}", Environment.NewLine, DateTime.Now, _applicationName, _applicationVersion);
        }

        private string GetLogFileName()
        {
            // One file per local date, for example Log.20240105.txt; the path is joined with a
            // backslash.
            return string.Format("{0}\\Log.{1:yyyyMMdd}.txt", _logFolder, DateTime.Now);
        }
    }
}
