/*
 * State enums for the tracking engine and the host, plus a presence status. Each enum starts at
 * zero, so an unset value reads as NotInitialized, Idle or Unknown.
 */
namespace Tobii.EyeX.EyeTracking
{
    public enum EngineState
    {
        NotInitialized,
        Initialize,
        WaitingForDevice,
        WaitingForConnection,
        ConnectToEyeTracker,
        PreparingForTracking,
        Tracking,
        Idle,
        Error,
        ConnectionError,
        Configuring,
        Strobe,
        FirmwareUpgrade
    }

    /// <summary>
    /// Numbered on its own, so a shared name has a different value in each enum. For example,
    /// Tracking is 4 here and 6 in EngineState.
    /// </summary>
    public enum EyeTrackingHostState
    {
        Idle,
        UnknownError,
        ConnectionError,
        Initializing,
        Tracking,
        WaitingForValidConfiguration,
        WaitingForDevice,
        WaitingForConnection,
        WaitingForEyeTrackingToBecomeEnabled,
        Configuring,
        Strobe,
        FirmwareUpgrade
    }

    public enum PresenceStatus
    {
        Unknown,
        Present,
        NotPresent
    }
}
