namespace Tobii.EyeX.Interaction.Core.Presence
{
    /// <summary>
    /// Generic presence information
    /// </summary>
    public struct GenericPresenceInfo
    {
        /// <summary>
        /// Ignore marks a signal that should not affect the combined status, unlike Unknown.
        /// </summary>
        public enum PresenceStatus
        {
            Error,
            Present,
            Away,
            Unknown,
            Ignore
        }

        /// <summary>
        /// Presence status
        /// </summary>
        public PresenceStatus Status { get; set; }

        /// <summary>
        /// Is attention on tracked screen
        /// </summary>
        public bool AttentionOnTrackedScreen { get; set; }

        /// <summary>
        /// object receiving signal
        /// </summary>
        public object Sender { get; set; }
    }
}
