using System;
using Briteza.Common.Logging;
using Briteza.Phoenix.Updater.Utilities;

namespace Briteza.Phoenix.Updater.Logging
{
    /// <summary>
    /// Writes the service's log to the trace listeners set up in app.config, one line an entry.
    /// </summary>
    public class TraceLog : ILog
    {
        public void Trace(string message) => Write("TRACE", message);

        public void Debug(string message) => Write("DEBUG", message);

        public void Info(string message) => Write("INFO", message);

        public void Warn(string message, Exception ex = null) => Write("WARN", message, ex);

        public void Error(string message, Exception ex = null) => Write("ERROR", message, ex);

        public void Fatal(string message, Exception ex = null) => Write("FATAL", message, ex);

        private static void Write(string level, string message, Exception exception = null)
        {
            System.Diagnostics.Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}{(exception == null ? string.Empty : Environment.NewLine + exception)}", Constants.LoggerName);
        }
    }
}
