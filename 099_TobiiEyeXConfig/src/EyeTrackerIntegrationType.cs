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

        // Further integration types the engine tells apart, kept after the ones above.
        Glasses,
        NoLicense,
        PlatformDriver,
        PlatformDriverOs,
        mounted,
        Companion,
        IntegratedWithType5,
        Usb,
        ScreenSharedTracker,
        DirectlyConnectedTracker,
        DirectlyConnectedTrackerWithCustomDevice,

        // Other names the engine's code uses for the types above.
        Invalid = Unknown,
        None = Unknown,
        Undefined = Unknown,
        Generic = Unknown,
        Display = Peripheral,
        REX = Peripheral,
        Integrated = InternalDisplay,
        Integrated2Screen = InternalBase,
        HeadMounted = HeadMountedDisplay,
    }
}
