/*
 * String keys that tag statistics events for application startup begin and done, application
 * shutdown done, and system software start and shutdown.
 */
namespace Tobii.Service.Statistics
{
#pragma warning disable CA1034 // Nested types should not be visible
    public class TobiiServiceStatisticsKeys
    {
        public const string AppStartupBegin = "app.startup.begin";

        public const string AppStartupDone = "app.startup.done";

        public const string AppShutdownDone = "app.shutdown.done";

        public const string SystemSoftwareShutdown = "system.software.shutdown";

        public const string SystemSoftwareStart = "system.software.start";
    }
}
