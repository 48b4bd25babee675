/*
 * Adds LogWrite to any object, forwarding the message to LogDebug.
 */
using Tobii.Tech.NETCommon.Logging;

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
