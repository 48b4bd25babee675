/*
 * Adapts the statistics client's logger interface to the application's logging extensions, sending
 * each level to its matching log call on this object.
 */
using Tobii.EyeX.Common.Extensions;
using Tobii.Experience.Logging.Abstractions;
using ILogger = Tobii.Statistics.Client.Common.Infrastructure.ILogger;

namespace Tobii.EyeX.Common.Statistics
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
			this.LogError(message);
		}
	}
}
