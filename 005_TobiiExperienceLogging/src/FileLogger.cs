using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Experience.Logging
{
    // Simple logger that just puts lines of text into a file.
    public sealed class FileLogger : ILogger, IDisposable
    {
        // Background thread that handles all of the writing to file so that we don't block any critical threads.
        private readonly Thread _workerThread;

        // Event to signal the worker thread when there is more logging work to do.
        private readonly AutoResetEvent _event = new(false);

        // Is the logger running
        private volatile bool _isRunning;

        // Structure used to pass data from the Logging thread to the worker thread.
        private readonly List<string> _queue = new();

        // Constructor.
        // fileNameWithPath = the name of the log file that we should put the text in.
        public FileLogger(string fileNameWithPath)
        {
            // Any failure to prepare the file shows a message box and returns early; the worker
            // thread is then never created or started, and Dispose must tolerate that.
            StreamWriter file;
            try
            {
                // if directory doesn't exist, create.
                var directory = Path.GetDirectoryName(fileNameWithPath);
                // A bare file name with no directory part ends up here and is reported through the
                // message box.
                if (string.IsNullOrEmpty(directory))
                {
                    throw new ArgumentNullException(
                        string.Format(CultureInfo.InvariantCulture, "Directory path could not be parsed from full path={0}", fileNameWithPath));
                }

                if (Directory.Exists(directory) == false)
                {
                    Directory.CreateDirectory(directory);
                }

                // Appends rather than overwrites, so each run adds a new header block to the same
                // file.
                file = File.AppendText(fileNameWithPath);
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not create log file! " + e.Message);
                return;
            }

            // Create our dedicated background thread to do the work.
            _workerThread = new Thread(obj =>
                                       {
                                           ((FileLogger) obj).DoBackgroundWork(file);
                                       }) {Name = "SimpleFileLogger worker thread", IsBackground = true};

            // Must be set before the thread starts, otherwise the worker loop would see false and
            // exit at once.
            _isRunning = true;

            // Start it up.
            _workerThread.Start(this);

            // Written through the queue like any other line, so it lands ahead of messages logged
            // after construction.
            var dateLine = "Application start: " + DateTime.Now.ToShortDateString() + " " +
                           DateTime.Now.ToLongTimeString();
            var underLine = new string('-', dateLine.Length);

            WriteLine(string.Empty);
            WriteLine(string.Empty);
            WriteLine(underLine);
            WriteLine(dateLine);
            WriteLine(underLine);
            WriteLine(string.Empty);
        }

        /// <summary>
        /// Log Debug-level message.
        /// </summary>
        /// <param name="message">Message to write.</param>
        /// <param name="e">In case exception occurred.</param>
        /// <param name="logWrapperType">Set Type according to which class we are in. </param>
        public void LogDebug(
            string message,
            Exception? e = null,
            Type? logWrapperType = null)
        {
            // The exception message and stack trace are only written at this level; other levels
            // add a separate DEBUG line for them.
            var temp = "DEBUG " + DateTime.Now.ToLongTimeString() + ": " + message;
            if (e != null)
            {
                temp += " - " + e.Message + "\n\n" + e.StackTrace + "\n";
            }

            WriteLine(temp);
        }

        /// <summary>
        /// Log Information-level message.
        /// </summary>
        /// <param name="message">Message to write.</param>
        /// <param name="e">In case exception occurred.</param>
        /// <param name="logWrapperType">Set Type according to which class we are in. </param>
        public void LogInfo(
            string message,
            Exception? e = null,
            Type? logWrapperType = null)
        {
            var temp = "INFO " + DateTime.Now.ToLongTimeString() + ": " + message;

            if (e != null)
            {
                temp += " - " + e.Message + "\n";

                // The DEBUG line with the stack trace is queued before this level's own line, so
                // it appears above it in the file.
                LogDebug(message, e, logWrapperType);
            }

            WriteLine(temp);
        }

        /// <summary>
        /// Log Warning-level message.
        /// </summary>
        /// <param name="message">Message to write.</param>
        /// <param name="e">In case exception occurred.</param>
        /// <param name="logWrapperType">Set Type according to which class we are in. </param>
        public void LogWarning(
            string message,
            Exception? e = null,
            Type? logWrapperType = null)
        {
            var temp = "WARNING " + DateTime.Now.ToLongTimeString() + ": " + message;

            if (e != null)
            {
                temp += " - " + e.Message + "\n";

                LogDebug(message, e, logWrapperType);
            }

            WriteLine(temp);
        }

        /// <summary>
        /// Log Error-level message.
        /// </summary>
        /// <param name="message">Message to write.</param>
        /// <param name="e">In case exception occurred.</param>
        /// <param name="logWrapperType">Set Type according to which class we are in. </param>
        public void LogError(
            string message,
            Exception? e = null,
            Type? logWrapperType = null)
        {
            var temp = "ERROR " + DateTime.Now.ToLongTimeString() + ": " + message;

            if (e != null)
            {
                temp += " - " + e.Message + "\n";

                LogDebug(message, e, logWrapperType);
            }

            WriteLine(temp);
        }

        /// <summary>
        /// Queue text to be written to file by the background thread.
        /// </summary>
        /// <param name="logMessage">Text that should be written.</param>
        private void WriteLine(string logMessage)
        {
            // Put the data to be printed into the queue.
            lock (_queue)
            {
                // The lock is held only to append; the file write happens on the worker so callers
                // never wait on disk I/O.
                _queue.Add(logMessage);
            }

            // Tell the background thread to do some work.
            _event.Set();
        }

        // This runs on our background thread.
        //
        // file = the file where we are supposed to put the text messages into.
        private void DoBackgroundWork(StreamWriter file)
        {
            // After Dispose clears the flag the loop ends after its current pass; lines queued
            // meanwhile are written after the loop, before the file is closed.
            while (_isRunning)
            {
                // Wait until we are told to do a work.
                _event.WaitOne();

                WriteQueuedMessages(file);

                // The messages are now in the file stream, flush it so that they get written to disk.
                file.Flush();
            }

            WriteQueuedMessages(file);
            file.Dispose();
        }

        private void WriteQueuedMessages(StreamWriter file)
        {
            // The queue is swapped out under the lock so writing to disk does not block
            // callers adding new lines.
            List<string> tempList = new();

            lock (_queue)
            {
                tempList.AddRange(_queue);
                _queue.Clear();
            }

            foreach (string message in tempList)
            {
                file.WriteLine(message);
            }
        }

        /// <summary>
        /// The worker writes what is still queued and closes the StreamWriter before Join returns.
        /// </summary>
        public void Dispose()
        {
            _isRunning = false;
            _event.Set();
            // Null when the constructor bailed out, so the null check keeps Dispose from throwing
            // in that case.
            _workerThread?.Join();
            _event.Dispose();
        }
    }
}
