namespace Tobii.Experience.Streaming.DeviceAdapter
{
  /// <summary>
  /// The ResultCode enumeration defines the set of possible results that can occur when calling a function.
  /// </summary>
  public enum ResultCode
  {
    /// <summary>
    /// Function successfully completed.
    /// </summary>
    Success = 0,
    /// <summary>
    /// Internal error.
    /// </summary>
    Internal = 1,
    /// <summary>
    /// The requested operation is not supported due to a licensing restriction.
    /// </summary>
    InsufficientLicense = 2,
    /// <summary>
    /// Function not supported.
    /// </summary>
    NotSupported = 3,
    /// <summary>
    /// Function not available for some reason. Re-authenticating might help (for example when using TobiiMobileSDK).
    /// </summary>
    NotAvailable = 4,
    /// <summary>
    /// Failed to establish connection to service library.
    /// </summary>
    ConnectionFailed = 5,
    /// <summary>
    /// The function timed out.
    /// </summary>
    TimedOut = 6,
    /// <summary>
    /// Out of memory (deprecated).
    /// </summary>
    AllocationFailed = 7,
    /// <summary>
    /// The function failed due to illegal parameter value.
    /// </summary>
    InvalidParameter = 8,
    /// <summary>
    /// [For next release]
    /// Calibration has already started. To start a new calibration, first stop old calibration else don't start calibration.
    /// </summary>
    CalibrationAlreadyStarted = 9,
    /// <summary>
    /// [For next release]
    /// Calibration has not started. To stop calibration, start it first
    /// </summary>
    CalibrationNotStarted = 10,
    /// <summary>
    /// [For next release]
    /// Tracker data is already subscribed for the specified request.
    /// </summary>
    AlreadySubscribed = 11,
    /// <summary>
    /// [For next release]
    /// Tracker data is not subscribed for the specified request.
    /// </summary>
    NotSubscribed = 12,
    /// <summary>
    /// [Deprecated]
    /// Operation failed. Please use API specific error code instead.
    /// </summary>
    OperationFailed = 13, // [Deprecated]
    /// <summary>
    /// Conflicting API instances are not allowed in the same process.
    /// </summary>
    ConflictingApiInstances = 14,
    /// <summary>
    /// Device is currently performing calibration.
    /// </summary>
    CalibrationBusy = 15,
    /// <summary>
    /// The library is already calling a callback on a subscriber
    /// instance. The operation must be deferred until this callback has
    /// finished.
    /// </summary>
    CallbackInProgress = 16,
    /// <summary>
    /// Maximum number of subscribers has been reached
    /// </summary>
    TooManySubscribers = 17,
    /// <summary>
    /// Failed to connect to tracker
    /// </summary>
    ConnectionFailedDriver = 18,


    /// <summary>
    /// You are not authorized to access the service, or denied access or
    /// not connected to TobiiAPI if authentication is applicable.
    /// </summary>
    Unauthorized = 19,
    /// <summary>
    /// Tracker Firmware upgrade in progress.
    /// </summary>
    FirmwareUpgradeInProgress = 20,

    /// <summary>
    /// The attempt to complete enrollment has timed out before at least n distinct faces have been accepted.
    /// </summary>
    FaceIdEnrollTimeout = 30,
    /// <summary>
    /// Enrollment failed because no face accepted from N attempts.
    /// </summary>
    FaceIdEnrollNoFace = 31,
    /// <summary>
    /// A face is attempted to be enrolled but the face is not accepted, e.g. the device must be adjusted.
    /// </summary>
    FaceIdEnrollFaceNotAccepted = 32,
    /// <summary>
    /// An internal error occurred e.g. out of memory or unresponsive device.
    /// </summary>
    FaceIdEnrollInternalError = 33,

    /// <summary>
    /// An unknown error has happened.
    /// @deprecated Use CameraOperationFailed instead
    /// </summary>
    [System.Obsolete("Please use CameraOperationFailed instead.")]
    UnknownError = 999,
    OK = Success,
    Ok = Success,
    ESupportedStreams_Ok = Success,
    ESupportedStreams_GeneralError = Internal,
    FaceIdEnrollErrUndefined = 34,
    FaceIdEnrollErrUserPresenceNeedsCalibration = 35,
    FaceIdEnrollErrUserPresenceTooFarAway = 36,
    FaceIdEnrollErrUserPresenceTooClose = 37,
    OperationUnavailable = 40,
    DeviceNotSubscribed = 41,
    DeviceNotStarted = 42,
    CalibrationAlreadyStopped = 43

  }
}
