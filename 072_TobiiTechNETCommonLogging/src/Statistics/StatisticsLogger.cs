/*
 * Adapts the statistics library's logger interface to the general logging by passing each level to
 * the matching LogExtensions method.
 */
using System;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.Tech.NETCommon.Logging.Statistics
{
    /// <summary>
    /// Connector between the general logging and the logging instance needed to log statistics.
    /// </summary>
    public class StatisticsLogger : Tobii.Statistics.ILogger
    {
        public void LogDebug(string message, Exception e = null)
        {
            // The message itself is passed as the extension's self argument, so entries are logged
            // under the string type. A null message makes GetType throw.
            LogExtensions.LogDebug(message, message, e);
        }

        public void LogInfo(string message, Exception e = null)
        {
            LogExtensions.LogInfo(message, message, e);
        }

        public void LogWarning(string message, Exception e = null)
        {
            LogExtensions.LogWarning(message, message, e);
        }

        public void LogError(string message, Exception e = null)
        {
            LogExtensions.LogError(message, message, e);
        }
    }
}
