namespace Tobii.EyeX.Interaction.Core.Presence
{
    public struct GenericPresenceInfo
    {
        public enum PresenceStatus
        {
            /// <summary>
            /// Error is the zero value, so a default GenericPresenceInfo reports Error, not
            /// Unknown.
            /// </summary>
            Error = 0,
            Present = 1,
            Away = 2,
            Unknown = 3,
            /// <summary>
            /// Ignore marks a reading that must not change presence, as ambient light data does.
            /// </summary>
            Ignore = 4
        }

        public PresenceStatus Status { get; set; }

        /// <summary>
        /// Indicates that the eye tracker attention is on the display it is mounted to.
        ///
        /// Always false unless set explicitly.
        /// </summary>
        public bool AttentionOnTrackedScreen { get; set; }

        /// <summary>
        /// Unused
        /// </summary>
        public object Sender { get; set; }
    }
}
