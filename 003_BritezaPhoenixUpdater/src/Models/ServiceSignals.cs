/*
 * Integer codes for pipe messages that start an update, report launcher shutdown, or stop the
 * service.
 */
namespace Briteza.Phoenix.Updater.Models
{
    /// <summary>
    /// Pipe communication signals.
    /// </summary>
    internal static class ServiceSignals
    {
        public const int StartUpdate = 201;

        public const int LauncherShutdown = 202;

        public const int StopService = 255;
    }
}
