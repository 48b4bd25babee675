namespace Tobii.EyeTracking.Integration.Framework.IntegrationId
{
    /// <summary>
    /// The combine button state.
    /// </summary>
    public class CombineButtonState
    {
        /// <summary>
        /// The unknown.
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
