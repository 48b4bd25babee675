/*
 * Callback signature for log entries, matching the parameters of LogHelper.LogFromContext.
 */
namespace Tobii.EyeX.Model
{
    public delegate void LogHandler(Client.LogLevel level, string scope, string message);
}
