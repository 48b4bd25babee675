/*
 * Adapts the statistics library's logger interface to the application's logging extensions. Each
 * level maps to the matching log call, except Error, which is logged as a warning with a
 * "Statistics error: " prefix.
 */
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Tech.NETCommon.Logging;
using ILogger = Tobii.Statistics.Client.Common.Infrastructure.ILogger;

namespace Tobii.EyeX.Troubleshoot.Statistics
{
    public class StatisticsLogger : ILogger
    {
        public void Debug(string message)
        {
            this.LogDebug(message);
        }

        public void Info(string message)
        {
            this.LogInfo(message);
        }

        public void Warning(string message)
        {
            this.LogWarning(message);
        }

        public void Error(string message)
        {
            this.LogWarning("Statistics error: " + message);
        }
    }
}
