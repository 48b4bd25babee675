/*
 * Adapts the statistics client's logger interface to this program's logging extension methods.
 * Each level is forwarded unchanged except errors, which are logged as warnings with a "Statistics
 * error: " prefix.
 */
using System.Diagnostics.CodeAnalysis;
using Tobii.Common.Logging;
using ILogger = Tobii.Statistics.Client.Common.Infrastructure.ILogger;

namespace Tobii.EyeX.Interaction.Core.Statistics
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
