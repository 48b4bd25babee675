namespace Tobii.Tech.NETCommon.Logging
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Threading;
  using System.Windows;

  /// <summary>
  /// A simple file logger which works well in multi-threaded applications.
  /// </summary>
  public sealed class FileLogger : ILogger, IDisposable
  {
    /// <summary>
    /// Runs DoBackgroundWork; only this thread touches the StreamWriter after construction, so
    /// callers never block on disk I/O.
    /// </summary>
    private readonly Thread _workerThread;
    private volatile bool _isRunning;
    private readonly AutoResetEvent _event = new AutoResetEvent(false);
    private readonly List<string> _queue = new List<string>();

    /// <summary>
    /// Creates an instance of an FileLogger for the current user of the computer. If the file (or directory) does not exists,
    /// then the log file is created (and all parent directories are also created if necessary).
    /// If an exception occurs, then an error message box is shown and nothing is written to the file.
    /// </summary>
    /// <param name="fileNameWithPath">The file to log messages to</param>
    public FileLogger(string fileNameWithPath)
    {
      StreamWriter file;
      try
      {
        var directoryPath = Path.GetDirectoryName(fileNameWithPath);
        if (string.IsNullOrEmpty(directoryPath))
        {
          throw new ArgumentNullException(string.Format(CultureInfo.InvariantCulture, "Directory path could not be parsed from full path={0}", fileNameWithPath));
        }

        if (!Directory.Exists(directoryPath))
        {
          Directory.CreateDirectory(directoryPath);
        }

        file = File.AppendText(fileNameWithPath);
      }
      catch (Exception e)
      {
        var errorMessage = "Could not create log file! " + e.Message;
        MessageBox.Show(errorMessage);
        // The worker is never created here, so Dispose has to tolerate a null _workerThread.
        return;
      }

      // The writer is captured by the lambda, so the worker thread owns it from here on.
      _workerThread = new Thread(obj => ((FileLogger)obj).DoBackgroundWork(file))
      {
        Name = "SimpleFileLogger worker thread",
        IsBackground = true
      };

      // Set before Start so the worker's loop condition is true on its first check.
      _isRunning = true;
      _workerThread.Start(this);
      string start = "Application start: " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString();
      string separator = new string('-', start.Length);
      // These lines are only queued; the worker writes them after it starts, ahead of any later
      // log call.
      WriteLine(string.Empty);
      WriteLine(string.Empty);
      WriteLine(separator);
      WriteLine(start);
      WriteLine(separator);
      WriteLine(string.Empty);
    }

    /// <summary>
    /// Writes a debug message to the log file.
    /// </summary>
    public void LogDebug(string message, Exception e = null, Type logWrapperType = null)
    {
      string errorMessage = "DEBUG " + DateTime.Now.ToLongTimeString() + ": " + message;
      if (e != null)
      {
        // The stack trace appears only on DEBUG lines; the other levels add just the exception
        // message.
        errorMessage += " - " + e.Message + "\n\n" + e.StackTrace + "\n";
      }

      WriteLine(errorMessage);
    }

    /// <summary>
    /// Writes a info message to the log file as well as the debug information
    /// </summary>
    public void LogInfo(string message, Exception e = null, Type logWrapperType = null)
    {
      string errorMessage = "INFO " + DateTime.Now.ToLongTimeString() + ": " + message;
      if (e != null)
      {
        errorMessage += " - " + e.Message + "\n";
        // With an exception, the DEBUG entry with the stack trace is queued before this INFO line,
        // so it comes first in the file.
        LogDebug(message, e, logWrapperType);
      }

      WriteLine(errorMessage);
    }


    /// <summary>
    /// Writes a warning message to the log file as well as the debug information
    /// </summary>
    public void LogWarning(string message, Exception e = null, Type logWrapperType = null)
    {
      string errorMessage = "WARNING " + DateTime.Now.ToLongTimeString() + ": " + message;
      if (e != null)
      {
        errorMessage += " - " + e.Message + "\n";
        LogDebug(message, e, logWrapperType);
      }

      WriteLine(errorMessage);
    }


    /// <summary>
    /// Writes an error message to the log file as well as the debug information
    /// </summary>
    public void LogError(string message, Exception e = null, Type logWrapperType = null)
    {
      string errorMessage = "ERROR " + DateTime.Now.ToLongTimeString() + ": " + message;
      if (e != null)
      {
        errorMessage += " - " + e.Message + "\n";
        LogDebug(message, e, logWrapperType);
      }

      WriteLine(errorMessage);
    }

    private void WriteLine(string logMessage)
    {
      lock (_queue)
      {
        _queue.Add(logMessage);
      }

      // Set after releasing the lock. Several Sets before the worker wakes collapse into one,
      // which is fine because each wake drains the whole queue.
      _event.Set();
    }

    private void DoBackgroundWork(StreamWriter file)
    {
      while (_isRunning)
      {
        _event.WaitOne();

        WriteQueuedMessages(file);

        // Flush every batch, because a background thread is killed without finishing when the
        // process exits.
        file.Flush();
      }

      // Messages queued after the last batch, while Dispose was stopping the loop.
      WriteQueuedMessages(file);
      file.Dispose();
    }

    private void WriteQueuedMessages(StreamWriter file)
    {
      // Copy out under the lock and write outside it, so file writes never hold up callers of
      // WriteLine.
      var workList = new List<string>();
      lock (_queue)
      {
        workList.AddRange(_queue);
        _queue.Clear();
      }

      foreach (var logMessage in workList)
      {
        file.WriteLine(logMessage);
      }
    }
    public void Dispose()
    {
      // Clear the flag before signalling. The worker wakes, writes what is still queued, then sees
      // false and exits, so Join returns only after the last messages are flushed.
      _isRunning = false;
      _event.Set();
      _workerThread?.Join();
      _event?.Dispose();
    }
  }
}
