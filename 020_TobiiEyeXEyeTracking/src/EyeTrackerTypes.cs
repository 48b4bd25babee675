/*
 * Shared enums for device modes, internal error codes, eye selection, stream type ids and
 * config-application launch results.
 */
namespace Tobii.EyeX.EyeTracking
{
    public enum DeviceMode
    {
        /// <summary>
        /// The only mode, with value 2 (1 shifted left by 1).
        /// </summary>
        WakeOnGaze = 1 << 1
    }

    public enum EyeXInternalErrorCode
    {
        NoError = 0,
        /// <summary>
        /// Ok and Success are aliases of NoError, all zero, so they compare equal.
        /// </summary>
        Ok = NoError,
        Success = NoError,

        Internal = 1,
        InsufficientLicense = 2,
        NotSupported = 3,
        NotAvailable = 4,
        ConnectionFailed = 5,
        TimedOut = 6,
        AllocationFailed = 7,
        AlreadyInitialized = 8,
        NotInitialized = 9,
        InvalidParameter = 10,
        CalibrationAlreadyStarted = 11,
        CalibrationNotStarted = 12,
        AlreadySubscribed = 13,
        NotSubscribed = 14,
        BufferTooSmall = 15,
        OperationFailed = 16,
        FirmwareNoResponse = 17,
        ConflictingApiInstances = 18,
        CalibrationBusy = 19,
        CallbackInProgress = 20,
        TooManySubscribers = 21,
        FaceIdEnrollTimeout = 22,
        FaceIdEnrollNoFace = 23,
        FaceIdEnrollFaceNotAccepted = 24,
        FaceIdEnrollInternalError = 25,
        FirmwareUpgradeInProgress = 26,

        //Device communication log in standard errors
        ConfigIncomplete = 400,
        /// <summary>
        /// Codes 1 to 26 are contiguous; the configuration and calibration codes start at 400, and
        /// UnknownError sits at 999.
        /// </summary>
        ConfigInvalidMonitor = 404,
        ConfigUserProfileNotSet = 405,
        ConfigNoCalibration = 406,
        TrackedMonitorNotAvailableForBuiltInTracker = 407,
        CalibrationTimeout = 500,
        UnknownError = 999
    }

    public enum EyeConfiguration
    {
        Both,
        Left,
        Right,
        None,
        /// <summary>
        /// NotSet has its own value, separate from None.
        /// </summary>
        NotSet
    }

    public enum StreamTypeId
    {
        /// <summary>
        /// Plain ids, not flag bits; StreamTypeBits holds the flag form of these streams.
        /// </summary>
        Gaze = 1280,
        Video = 1281,
        VideoCleanIr = 1282,
        Presence = 1284,
        AlgoDebug = 6000,
        HeadPose = 1000000,
        LowFreqHeadPosition = 1000001,
        LowFreqHeadRotation = 1000002,
        MultipleFaces = 1000003,
        FaceId = 1000004
    }

    public enum LaunchConfigApplicationResult
    {
        Ok,
        InvalidStatus,
        LaunchError,
    }
}
