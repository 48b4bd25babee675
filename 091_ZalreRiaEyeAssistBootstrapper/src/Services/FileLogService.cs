/*
 * Writes log entries to a text file that File.CreateText creates or overwrites at construction.
 * AutoFlush means each entry reaches the file as soon as it is written. Each level method adds a
 * tag and a timestamp, puts the message on the next line and hands it to WriteToFile. WriteToFile
 * appends the exception chain and writes the whole entry under a lock, so entries from different
 * threads do not interleave.
 */
using System;
using System.IO;

namespace ZalreRia.EyeAssist.Bootstrapper.Services
{
    public class FileLogService : ILogService
    {
        private readonly StreamWriter _fileStreamWriter;
        private readonly object _lockObject = new object();

        public FileLogService(string fileName)
        {
            _fileStreamWriter = File.CreateText(fileName);
            _fileStreamWriter.AutoFlush = true;
        }

        private static string FormattedDate
        {
            // Local time with milliseconds after a comma, for example a time part of 14:05:09,123.
            get { return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff"); }
        }

        public void Debug(string message, Exception exception = null)
        {
            WriteToFile("[DEBUG] " + FormattedDate + Environment.NewLine + message, exception);
        }

        public void Info(string message, Exception exception = null)
        {
            WriteToFile("[INFO] " + FormattedDate + Environment.NewLine + message, exception);
        }

        public void Warn(string message, Exception exception = null)
        {
            WriteToFile("[WARN] " + FormattedDate + Environment.NewLine + message, exception);
        }

        public void Error(string message, Exception exception = null)
        {
            WriteToFile("[ERROR] " + FormattedDate + Environment.NewLine + message, exception);
        }

        public void Fatal(string message, Exception exception = null)
        {
            WriteToFile("[FATAL] " + FormattedDate + Environment.NewLine + message, exception);
        }

        /// <summary>
        /// Walks the inner-exception chain from the outermost exception. One inner exception gives
        /// the message followed by two blocks, outer then inner, each made of "type: message" and
        /// its stack trace.
        /// </summary>
        private void WriteToFile(string message, Exception exception = null)
        {
            string composedMessage = message;
            Exception innerEx = exception;
            while (innerEx != null)
            {
                composedMessage += Environment.NewLine + innerEx.GetType()?.ToString() + ": " +
                                   innerEx.Message + Environment.NewLine + innerEx.StackTrace;
                innerEx = innerEx.InnerException;
            }

            lock (_lockObject)
            {
                _fileStreamWriter.WriteLine(composedMessage);
            }
        }
    }
}
