using Microsoft.CSharp;

namespace Tobii.Statistics.Client.Common
{
    /// <summary>
    /// Entries with a level numerically above the configured record level are dropped, so the order
    /// of these values matters.
    /// </summary>
    public enum Level
    {
        /// <summary>
        /// No entries recorded
        /// </summary>
        None=0,
        /// <summary>
        /// All possible entries recorded
        /// </summary>
        All=1,
        /// <summary>
        /// Default recording level
        /// </summary>
        Default = 2,
        /// <summary>
        /// More information about chip state to facilitate advanced error tracking
        /// </summary>
        VerboseError = 3,
        /// <summary>
        /// More detailed information about usage patterns.
        /// </summary>
        VerboseUsage = 4,
    }
}
