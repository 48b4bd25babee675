using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Interaction.Client;

namespace Tobii.EyeX.Client
{
    public static class LogHelper
    {
        /// <summary>
        /// Each level maps to the logger method of that name, and every entry is tagged with Context. Any other level throws,
        /// so a new LogLevel value needs a case here.
        /// </summary>
        public static void LogFromContext(LogLevel level, string scope, string message)
        {
            ILogger log = LoggingService.GetLogger(scope);
            switch (level)
            {
                case LogLevel.Debug:
                    log.LogDebug(message, logWrapperType: typeof(Context));
                    break;

                case LogLevel.Info:
                    log.LogInfo(message, logWrapperType: typeof(Context));
                    break;

                case LogLevel.Warning:
                    log.LogWarning(message, logWrapperType: typeof(Context));
                    break;

                case LogLevel.Error:
                    log.LogError(message, logWrapperType: typeof(Context));
                    break;

                default:
                    throw new ArgumentOutOfRangeException($"Cannot handle LogLevel: {level}");
            }
        }
    }
}
