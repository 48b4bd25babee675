namespace Tobii.EyeTracking.Integration.Framework.IntegrationId
{
    /// <summary>
    /// The radio button state.
    /// </summary>
    public class RadioButtonState
    {
        /// <summary>
        /// The unknown state.
        /// </summary>
        public static readonly string Unknown = "Unknown";

        /// <summary>
        /// The checked state.
        /// </summary>
        public static readonly string Checked = "Checked";

        /// <summary>
        /// The un checked state.
        /// </summary>
        public static readonly string UnChecked = "UnChecked";

        /// <summary>
        /// The not available.
        /// </summary>
        public static readonly string NotAvailable = "NotAvailable";
    }
}
