namespace Tobii.EyeX.Interaction.Settings.IpcContract
{
    /// <summary>
    /// Enum describing platform availability.
    /// </summary>
    public enum Availability
    {
        /// <summary>
        /// The status is unknown.  This exists for parity with code, for example in C++ where you don't get nullables.
        /// You likely will never get this value out of an API
        /// </summary>
        Unknown,
        
        /// <summary>
        /// Feature is available
        /// </summary>
        Available,

        /// <summary>
        /// Feature setting is toggled off in the user configuration
        /// </summary>
        AvailableButDisabled,

        /// <summary>
        /// Feature is not available and cannot be made available until a certain criteria are met
        /// </summary>
        NotAvailable
    }

    /// <summary>
    /// Stores which specific criteria failed, in bitwise flags.
    /// </summary>
    /// <remarks>
    /// When values are added, update OsConstants.cs in platform common to add the constants.
    /// </remarks>
    [System.Flags]
    public enum FailedCriteria
    {
        /// <summary>
        /// No failed criteria: means you're available, or no status has been gathered yet (and status would be unknown)
        /// </summary>
        None = 0,

        /// <summary>
        /// Requires one single enabled display to be enabled. Can not be on more than one display at once
        /// </summary>
        RequiresOneDisplayOnly = 1 << 0,

        /// <summary>
        /// Extending only mode is required - no duplication can be in effect.
        /// </summary>
        RequiresNoScreenDuplication = 1 << 1,
        
        /// <summary>
        /// Requires more than just a built-in display
        /// </summary>
        RequiresMultipleScreens = 1 << 2,

        /// <summary>
        /// Requires at least one screen supporting DDC/CI dimming
        /// </summary>
        RequiresDimmableScreen = 1 << 3,

        /// <summary>
        /// Requires no external screen to be extending, for features like Table tap to wake/sleep
        /// This is deprecated and no longer checked for.
        /// </summary>
        RequiresNoExternalScreen = 1 << 7, // 128

        /// <summary>
        /// Requires no display duplication on an external monitor to be active
        /// This is deprecated and no longer checked for.
        /// </summary>
        RequiresNoDuplicationOnExternalScreen = 1 << 8, // 256

        /// <summary>
        /// The system requires a monitor that is tracked by the Tobii Tracking service, and only one is tracking.
        /// </summary>
        RequiresTrackedMonitor = 1 << 9, // 512

        /// <summary>
        /// Requires a supported Windows version.
        /// </summary>
        RequiresSupportedWindowsVersion = 1 << 10, // 1024

        /// <summary>
        /// Requires that the system is operating off AC Power, for features like Battery Saver.
        /// </summary>
        RequiresAcPowerSource = 1 << 11, // 2048

        /// <summary>
        /// The feature requires Avatar to be disabled.
        /// </summary>
        RequiresAvatarDisabled = 1 << 12 // 4096
    }
}
