namespace Tobii.EyeTracking.Integration.Framework.IntegrationId
{
    /// <summary>
    /// The window state.
    /// </summary>
    public static class WindowState
    {
        /// <summary>
        /// The unknown state.
        /// </summary>
        public static readonly string Unknown = "Unknown";

        /// <summary>
        /// The not available.
        /// </summary>
        public static readonly string NotAvailable = "NotAvailable";

        /// <summary>
        /// The visible state.
        /// </summary>
        public static readonly string Visible = "Visible";
    }
}
