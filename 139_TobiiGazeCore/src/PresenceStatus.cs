namespace Tobii.Gaze.Core
{
    /// <summary>
    /// Enumeration for the presence status.
    /// </summary>
    public enum PresenceStatus
    {
        /// <summary>
        /// The presence is unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The presence is detected.
        /// </summary>
        Present,

        /// <summary>
        /// The presence is not detected.
        /// </summary>
        NotPresent
    }
}
