namespace Tobii.EyeTracking.Integration.Framework.IntegrationId
{
    /// <summary>
    /// The tab item state.
    /// </summary>
    public static class TabItemState
    {
        /// <summary>
        /// The unknown state.
        /// </summary>
        public static readonly string Unknown = "Unknown";

        /// <summary>
        /// The selected state.
        /// </summary>
        public static readonly string Selected = "Selected";

        /// <summary>
        /// The not selected state.
        /// </summary>
        public static readonly string NotSelected = "NotSelected";

        /// <summary>
        /// The not available.
        /// </summary>
        public static readonly string NotAvailable = "NotAvailable";
    }
}
