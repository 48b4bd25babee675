using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Interaction.Client;

namespace Tobii.EyeX.Client
{
    public static class LogHelper
    {
        /// <summary>
        /// Verbose maps to debug, and every entry is tagged with Context. Any other level throws,
        /// so a new LogLevel value needs a case here.
        /// </summary>
        public static void LogFromContext(LogLevel level, string scope, string message)
        {
            ILogger log = LoggingService.GetLogger(scope);
            switch (level)
            {
                case LogLevel.Verbose:
                    log.LogDebug(message, contextType: typeof(Context));
                    break;

                case LogLevel.Info:
                    log.LogInfo(message, contextType: typeof(Context));
                    break;

                case LogLevel.Warning:
                    log.LogWarning(message, contextType: typeof(Context));
                    break;

                case LogLevel.Error:
                    log.LogError(message, contextType: typeof(Context));
                    break;

                default:
                    throw new ArgumentOutOfRangeException($"Cannot handle LogLevel: {level}");
            }
        }
    }
}
