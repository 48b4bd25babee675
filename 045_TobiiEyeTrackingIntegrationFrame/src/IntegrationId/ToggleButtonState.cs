namespace Tobii.EyeTracking.Integration.Framework.IntegrationId
{
    /// <summary>
    /// The toggle button state.
    /// </summary>
    public static class ToggleButtonState
    {
        /// <summary>
        /// The unknown state.
        /// </summary>
        public static readonly string Unknown = "Unknown";

        /// <summary>
        /// The checked enabled state.
        /// </summary>
        public static readonly string CheckedEnabled = "CheckedEnabled";

        /// <summary>
        /// The checked disabled state.
        /// </summary>
        public static readonly string CheckedDisabled = "CheckedDisabled";

        /// <summary>
        /// The un checked enabled state.
        /// </summary>
        public static readonly string UnCheckedEnabled = "UnCheckedEnabled";

        /// <summary>
        /// The un checked disabled state.
        /// </summary>
        public static readonly string UnCheckedDisabled = "UnCheckedDisabled";

        /// <summary>
        /// The not available.
        /// </summary>
        public static readonly string NotAvailable = "NotAvailable";
    }
}
