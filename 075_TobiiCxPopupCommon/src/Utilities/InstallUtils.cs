using System;
using System.Diagnostics;
using System.IO;

namespace Tobii.Cx.Popup.Common.Utilities
{
    /// <summary>
    /// Install steps that write what they do to a log writer.
    /// </summary>
    public static class InstallUtils
    {
        public static void Log(TextWriter writer, string message)
        {
            writer.WriteLine(message);
        }

        /// <summary>
        /// Runs the program hidden, waits for it and logs its output; a non-zero exit code throws.
        /// </summary>
        public static void RunProcess(string fileName, string arguments, TextWriter writer)
        {
            Log(writer, fileName + " " + arguments);
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            using (var process = Process.Start(startInfo))
            {
                var error = process.StandardError.ReadToEndAsync();
                Log(writer, process.StandardOutput.ReadToEnd());
                process.WaitForExit();
                Log(writer, error.Result);
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(string.Format("{0} exited with code {1}", fileName, process.ExitCode));
                }
            }
        }

        /// <summary>
        /// Logs the failure to the writer and to the event log under the given source.
        /// </summary>
        public static void LogInstallerException(string message, string eventLogSource, Exception exception, TextWriter writer)
        {
            var text = message + Environment.NewLine + exception;
            Log(writer, text);
            try
            {
                EventLog.WriteEntry(eventLogSource, text, EventLogEntryType.Error);
            }
            catch (Exception)
            {
                // No event log or no right to write to it: the writer has the message.
            }
        }
    }
}
