using Tobii.EyeX.Troubleshoot.Scanning.Helpers;

namespace Tobii.EyeX.Troubleshoot.Scanning.Logging
{
    /// <summary>
    /// Used to report progress and append log lines.
    /// </summary>
    public interface IReporter
    {
        /// <summary>
        /// Reports progress info
        /// </summary>
        /// <param name="info">Contains progress information</param>
        void ReportProgress(ProgressInfo info);

        /// <summary>
        /// MonitorAnalyser writes the report text through this, one call per line, separately from
        /// progress reports.
        /// </summary>
        void AppendLogLine(string message);
    }
}
