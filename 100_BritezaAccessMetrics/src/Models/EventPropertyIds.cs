namespace Briteza.Access.Metrics.Models
{
    /// <summary>
    /// A collection of ids for top-level properties that shouldn't be added as custom properties in the telemetry events.
    /// </summary>
    public static class EventPropertyIds
    {
        public static string CrashDeviceModel => "appInsights.deviceModel";

        public static string CrashApplicationVersion => "appInsights.appVersion";
    }
}
