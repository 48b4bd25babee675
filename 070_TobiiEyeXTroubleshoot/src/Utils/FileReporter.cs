/*
 * Buffers progress messages and free-form log lines in memory, then writes them as one text file
 * in the folder from FilePathUtil. Callers append through ReportProgress or AppendLogLine and then
 * call WriteToFile, which also registers the file path with Packager.Files.
 */
using System.IO;
using System.Text;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;
using Tobii.EyeX.Troubleshoot.Scanning.Logging;

namespace Tobii.EyeX.Troubleshoot.Utils
{
    public class FileReporter : IReporter
    {
        private readonly string _filePath;
        private readonly StringBuilder _logBuilder = new StringBuilder();

        public FileReporter(string fileName)
        {
            _filePath = Path.Combine(FilePathUtil.GetLogFilePath(), fileName);
        }

        public void ReportProgress(ProgressInfo info)
        {
            _logBuilder.AppendLine(info.Message);
            if (info.ExceptionThrown != null)
            {
                _logBuilder.AppendLine(info.ExceptionThrown.ToString());
            }
        }

        public void AppendLogLine(string message)
        {
            _logBuilder.AppendLine(message);
        }

        public void WriteToFile()
        {
            var directory = new DirectoryInfo(Path.GetDirectoryName(_filePath) ?? string.Empty);
            // Creating the folder first keeps File.WriteAllText from failing when the folder does
            // not exist yet.
            if (!directory.Exists)
            {
                directory.Create();
            }
            // Overwrites any existing file with the whole buffer; the buffer is kept, so calling
            // again rewrites every earlier line.
            File.WriteAllText(_filePath, _logBuilder.ToString());
			Packager.Files.Add(_filePath);
        }
    }
}
