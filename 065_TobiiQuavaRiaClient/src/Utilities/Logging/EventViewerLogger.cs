using System;
using System.Diagnostics;
using Tobii.QuavaRia.Common;

namespace Tobii.QuavaRia.Client.Utilities.Logging
{
    /// <summary>
    /// Writes log entries to the Windows event log under the given source.
    /// </summary>
    public sealed class EventViewerLogger : ILog
    {
        private readonly string _source;

        public EventViewerLogger(string source)
        {
            if (!EventLog.SourceExists(source))
            {
                EventLog.CreateEventSource(source, "Application");
            }

            _source = source;
        }

        public void Debug(object message, Exception exception)
        {
            Write(message, exception, EventLogEntryType.Information);
        }

        public void Info(object message, Exception exception)
        {
            Write(message, exception, EventLogEntryType.Information);
        }

        public void Warn(object message, Exception exception)
        {
            Write(message, exception, EventLogEntryType.Warning);
        }

        public void Error(object message, Exception exception)
        {
            Write(message, exception, EventLogEntryType.Error);
        }

        public void Fatal(object message, Exception exception)
        {
            Write(message, exception, EventLogEntryType.Error);
        }

        public void Dispose()
        {
        }

        private void Write(object message, Exception exception, EventLogEntryType type)
        {
            var text = exception == null ? Convert.ToString(message) : message + Environment.NewLine + exception;
            EventLog.WriteEntry(_source, text, type);
        }
    }
}
