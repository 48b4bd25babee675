namespace Tobii.License.Helper
{
    using System;
    using System.Globalization;
    using System.IO;
    using Tobii.Licensing;

    /// <summary>
    /// Writes the licensing library's log and the helper's own output to the console (unless silent)
    /// and, once a log file is set, to that file too. Debug lines go to the log file only.
    /// </summary>
    public class HelperLogger : ILicenseLogger, IDisposable
    {
        private readonly object _lock = new object();
        private readonly TextWriter _console;
        private StreamWriter _logFile;

        public HelperLogger(TextWriter console)
        {
            _console = console;
        }

        public bool Silent { get; set; }

        public void OpenLogFile(string path)
        {
            var folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            _logFile?.Dispose();
            _logFile = new StreamWriter(path, true) { AutoFlush = true };
            Write("Logging to " + path);
        }

        public void Write(string line)
        {
            lock (_lock)
            {
                if (!Silent)
                {
                    _console.WriteLine(line);
                }

                WriteToFile(line);
            }
        }

        public void Debug(string message)
        {
            lock (_lock)
            {
                WriteToFile("Debug: " + message);
            }
        }

        public void Info(string message)
        {
            Write("Info: " + message);
        }

        public void Warning(string message)
        {
            Write("Warning: " + message);
        }

        public void Error(string message)
        {
            Write("Error: " + message);
        }

        public void Dispose()
        {
            _logFile?.Dispose();
            _logFile = null;
        }

        private void WriteToFile(string line)
        {
            _logFile?.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, line));
        }
    }
}
