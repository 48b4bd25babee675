/*
 * Passes the statistics library's log calls on to the project's logging extensions. Each method
 * gives the message twice, first as the extension's first argument and then as the text, together
 * with any exception.
 */
using System;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Experience.Logging.Statistics
{
    public class StatisticsLogger : Tobii.Statistics.ILogger
    {
        public void LogDebug(string message, Exception e = null)
        {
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
