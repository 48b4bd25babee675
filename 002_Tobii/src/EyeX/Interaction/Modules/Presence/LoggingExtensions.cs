/*
 * Adds LogWrite to every object as an alias that writes the message at debug level.
 */
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public static class LoggingExtensions
    {
        public static void LogWrite(this object self, string message)
        {
            self.LogDebug(message);
        }
    }
}
