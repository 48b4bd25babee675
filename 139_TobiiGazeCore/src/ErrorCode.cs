namespace Tobii.Gaze.Core
{
    /// <summary>
    /// The ErrorCode represents errors encountered by the TobiiGaze library. Many callback
    /// functions take an ErrorCode, which normally will be the ERROR_CODE_SUCCESS value,
    /// indicating that the callback has been successful.Any non-zero value means that the
    /// callback has failed, and the actual value indicates the cause of the failure.
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        ///  The operation was completed successfully.
        /// </summary>
        Success = 0,

        /// <summary>
        /// An unspecified error happened.
        /// </summary>
        UnknownError = 1,

        /// <summary>
        /// An internal memory allocation failed.
        /// </summary>
        OutOfMemory = 2,

        /// <summary>
        /// Too much data to return. Handled internally, not exposed to callbacks.
        /// </summary>
        BufferTooSmall = 3,

        /// <summary>
        /// An invalid parameter was passed to a function, or otherwise encountered.
        /// </summary>
        InvalidParameter = 4,

        /// <summary>
        /// A potentially blocking call did not complete in the allotted time.
        /// </summary>
        Timeout = 100,

        /// <summary>
        /// The operation was aborted.
        /// </summary>
        OperationAborted = 101,

        /// <summary>
        /// The provided URL is invalid or could not be resolved.
        /// </summary>
        InvalidUrl = 200,

        /// <summary>
        /// Could not resolve name.
        /// </summary>
        EndpointNameLookupFailed = 201,

        /// <summary>
        /// Could not establish network connection.
        /// </summary>
        EndpointConnectFailed = 202,

        /// <summary>
        /// Could not communicate with Eye Tracker.
        /// </summary>
        DeviceCommunicationError = 203,

        /// <summary>
        /// TobiiGaze is already connected to Eye Tracker.
        /// </summary>
        AlreadyConnected = 204,

        /// <summary>
        /// TobiiGaze is not connected to Eye Tracker.
        /// </summary>
        NotConnected = 205,

        /// <summary>
        /// Clock correction synchronization error.
        /// </summary>
        TimeSyncCommunicationError = 206,

        /// <summary>
        /// The Tobii Service returned unexpected data.
        /// </summary>
        ProtocolDecodingError = 300,

        /// <summary>
        /// The Tobii Service returned an incompatible communication version.
        /// </summary>
        ProtocolVersionError = 301,

        /// <summary>
        /// Client is not identified and no client profile is set.
        /// </summary>
        ConfigNotInitialized = 400,

        /// <summary>
        /// No Tobii Eye Tracker installed.
        /// </summary>
        TobiiEyeTrackingNotAvailable = 401,

        /// <summary>
        /// Installed Tobii User Mode Drivers are free trial versions, which are incompatible with this build.
        /// </summary>
        TobiiEyeTrackingIncompatible = 402,

        /// <summary>
        /// There was an error retrieving values from persistent client profile storage,
        /// or the content was invalid.
        /// </summary>
        ConfigIncomplete = 403,

        /// <summary>
        /// The identified monitor setup causes tracking limitations and must be corrected.
        /// </summary>
        ConfigInvalidMonitor = 404,

        /// <summary>
        /// There was an error during identification or client profile retrieval.Make sure
        /// the service is running, and the user can be identified by the operating system.
        /// </summary>
        ConfigUserProfileNotSet = 405,

        /// <summary>
        /// A generic not-calibrated error code.
        /// </summary>
        ConfigNoCalibration = 406,

        /// <summary>
        /// Unknown operation encountered on the tracker.
        /// </summary>
        FirmwareUnknownOperation = 536872192,

        /// <summary>
        /// Unsupported operation encountered on the tracker.
        /// </summary>
        FirmwareUnsupportedOperation = 536872193,

        /// <summary>
        /// Operation failed on the tracker.
        /// </summary>
        FirmwareOperationFailed = 536872194,

        /// <summary>
        /// Invalid payload encountered on the tracker.
        /// </summary>
        FirmwareInvalidPayload = 536872195,

        /// <summary>
        /// Operation uses invalid unique ID on the tracker.
        /// </summary>
        FirmwareUnknownId = 536872196,

        /// <summary>
        /// Operation not authorized on the tracker.
        /// </summary>
        FirmwareUnauthorized = 536872197,

        /// <summary>
        /// Operation requires an additional extension on the tracker.
        /// </summary>
        FirmwareExtensionRequired = 536872198,

        /// <summary>
        /// Internal firmware error on the tracker.
        /// </summary>
        FirmwareInternalError = 536872199,

        /// <summary>
        /// Invalid operation state on the tracker.
        /// </summary>
        FirmwareStateError = 536872200,

        /// <summary>
        /// Invalid payload type encountered on the tracker.
        /// </summary>
        FirmwareInvalidParameter = 536872201,

        /// <summary>
        /// Operation was aborted - likely by disconnecting from the tracker.
        /// </summary>
        FirmwareOperationAborted = 536872202
    }
}
