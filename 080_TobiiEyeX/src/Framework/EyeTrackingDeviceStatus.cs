namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Describes the eye tracking device status used in the DiagnosticsData diagnostics property.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum EyeTrackingDeviceStatus
    {
        /// <summary>
        /// Initializing.
        /// </summary>
        Initializing = 1,

        /// <summary>
        /// Not connected.
        /// </summary>
        NotAvailable,

        /// <summary>
        /// Invalid configuration.
        /// </summary>
        InvalidConfiguration,

        /// <summary>
        /// Not connected.
        /// </summary>
        DeviceNotConnected,

        /// <summary>
        /// Tracking.
        /// </summary>
        Tracking,

        /// <summary>
        /// Tracking paused.
        /// </summary>
        TrackingPaused,

        /// <summary>
        /// Configuring.
        /// </summary>
        Configuring,

        /// <summary>
        /// Unknown error (please see the Engine log for details).
        /// </summary>
        UnknownError,

        /// <summary>
        /// Connection error.
        /// </summary>
        ConnectionError,

        /// <summary>
        /// Tracking unavailable.
        /// </summary>
        TrackingUnavailable,
    }
}
