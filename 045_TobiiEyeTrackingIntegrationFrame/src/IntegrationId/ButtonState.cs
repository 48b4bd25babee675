namespace Tobii.EyeTracking.Integration.Framework.IntegrationId
{
    /// <summary>
    /// The button state.
    /// </summary>
    public static class ButtonState
    {
        /// <summary>
        /// The unknown state.
        /// </summary>
        public static readonly string Unknown = "Unknown";

        /// <summary>
        /// The enabled state.
        /// </summary>
        public static readonly string Enabled = "Enabled";

        /// <summary>
        /// The disabled state.
        /// </summary>
        public static readonly string Disabled = "Disabled";

        /// <summary>
        /// The not available.
        /// </summary>
        public static readonly string NotAvailable = "NotAvailable";
    }
}
