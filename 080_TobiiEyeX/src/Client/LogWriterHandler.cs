/*
 * Receives one log entry as a level, a scope string and a message.
 */
namespace Tobii.EyeX.Client
{
    public delegate void LogWriterHandler(LogLevel level, string scope, string message);
}
