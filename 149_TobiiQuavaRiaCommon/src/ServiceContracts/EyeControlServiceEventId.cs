namespace Tobii.QuavaRia.Common.ServiceContracts
{
    /// <summary>
    /// An enum of defined callbacks that any clients can subscribe to. Note that the same enumeration is used for
    /// both of the gaze selection clients, e.g. the Engine/GE manager as well as the Viewer clients like the
    /// Sticky Notes application. 
    /// </summary>
    public enum EyeControlServiceEventId
    {
        /// <summary>
        /// Registered clients changed - as defined by <see cref="IEyeControlService.GetRegisteredClients"/>.
        /// </summary>
        RegisteredClientsChanged = 0, // not relevant for viewers

        /// <summary>
        /// Server is shutting down.
        /// </summary>
        ServerIsShuttingDown = 1,

        /// <summary>
        /// The user profile has been switched.
        /// </summary>
        UserProfileSwitched = 2,

        /// <summary>
        /// The profile has changed, i.e. a user profile has been added/removed/modified.
        /// </summary>
        ProfileChanged = 3,

        /// <summary>
        /// The server culture has changed - also see <see cref="IEyeControlService.GetCurrentCulture"/>.
        /// </summary>
        CurrentCultureChanged = 4, // not relevant for viewers

        /// <summary>
        /// Interaction settings has changed.
        /// </summary>
        ClientInteractionSettingsChanged = 5,

        /// <summary>
        /// Client property store entry changed.
        /// </summary>
        ClientPropertyStoreChanged = 6,

        /// <summary>
        /// Client settings changed.
        /// </summary>
        ClientSettingsChanged = 7,

        /// <summary>
        /// Interaction mode has changed - also see <see cref="IEyeControlService.SetInteractionMode"/> 
        /// </summary>
        InteractionModeChanged = 8,

        /// <summary>
        /// Windows control has changed - also see <see cref="IEyeControlService.EnableWindowsControl"/> 
        /// </summary>
        WindowsControlEnabledChanged = 9,

        /// <summary>
        /// These numeric values are part of the shared contract between clients and server, so
        /// changing or reusing a number breaks subscribers.
        /// </summary>
        TrackedEyeChanged = 10,
        CalibrationStarted = 11,
        CalibrationMoveToNextPoint = 12,
        CalibrationCalculationStarted = 13,
        CalibrationFinished = 14, // not relevant for viewers
        CalibrationChanged = 15,
        TrackStatusVisibilityChanged = 16, // not relevant for viewers
        ConnectionStateChanged = 17, // not relevant for viewers

        /// <summary>
        /// The eye tracker has changed and we should refetch info with GetCurrentEyeTracker.
        /// </summary>
        EyeTrackerInfoChanged = 18,

        /// <summary>
        /// Eye tracker data has been downsampled into 30 fps. Also see <see cref="IEyeControlService"/>.
        /// </summary>
        GazeData = 19,

        /// <summary>
        /// Raw gaze data from eye tracker - typically 120 fps.
        /// </summary>
        RawGazeData = 20,

        /// <summary>
        /// Size of the specified calibration plane has changed.
        /// </summary>
        CalibrationPlaneSizeChanged = 21,

        /// <summary>
        /// Firmware upgrade started.
        /// </summary>
        FirmwareUpgradeStarted = 22,

        /// <summary>
        /// Firmware upgrade ended.
        /// </summary>
        FirmwareUpgradeEnded = 23,

        /// <summary>
        /// Firmware upgrade progress.
        /// </summary>
        FirmwareUpgradeProgress = 24,

        /// <summary>
        /// Server settings have changed.
        /// </summary>
        ServerSettingsChanged = 25,
    }
}
