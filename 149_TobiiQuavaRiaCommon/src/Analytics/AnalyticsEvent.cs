/*
 * Supplies the fixed event-name strings that AnalyticsManager.Record sends to Segment; each getter
 * returns the same literal on every call, so callers pass these properties rather than typing
 * names.
 */
namespace Tobii.QuavaRia.Common.Analytics
{
    /// <summary>
    /// Segment analytics events.
    /// </summary>
    public static class AnalyticsEvent
    {
        /// <summary>
        /// The property name and the sent string differ: SessionStarted sends "open_app" and
        /// SessionEnded sends "close_app", so search by the literal when matching events in
        /// Segment.
        /// </summary>
        public static string SessionStarted
        {
            get { return "open_app"; }
        }

        public static string SessionEnded
        {
            get { return "close_app"; }
        }

        public static string ClientRegistered
        {
            get { return "client_registered"; }
        }

        public static string ClientUnregistered
        {
            get { return "client_unregistered"; }
        }

        public static string DesktopAccessStarted
        {
            get { return "desktopaccess_started"; }
        }

        public static string DesktopAccessStopped
        {
            get { return "desktopaccess_stopped"; }
        }

        public static string Paused
        {
            get { return "paused"; }
        }

        public static string Resumed
        {
            get { return "resumed"; }
        }

        public static string CalibrationStarted
        {
            get { return "calibration_started"; }
        }

        public static string ProfileChanged
        {
            get { return "profile_changed"; }
        }
    }
}
