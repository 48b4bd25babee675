namespace Tobii.EyeX.Config
{
    /// <summary>
    /// Describes how the eye tracker is integrated
    /// </summary>
    public enum EyeTrackerIntegrationType
    {
        /// <summary>
        /// Returned when no mounting is stored for the tracker, and is the default value of this
        /// enum.
        /// </summary>
        Unknown,
        /// <summary>
        /// USB dongle
        /// </summary>
        Peripheral,
        /// <summary>
        /// Eye tracker is integrated into a monitor or tablet device
        /// </summary>
        InternalDisplay,
        /// <summary>
        /// Eye tracker is integrated into the base of a PC
        /// </summary>
        InternalBase,
        /// <summary>
        /// External display, both display and eye tracker stand-alone
        /// </summary>
        ExternalDisplay,
        /// <summary>
        /// Head mounted
        /// </summary>
        HeadMountedDisplay,
    }
}
