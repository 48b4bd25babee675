namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Describes the eye tracking configuration status used in the DiagnosticsData diagnostics property.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum EyeTrackingConfigurationStatus
    {
        /// <summary>
        /// Monitor setup is valid and a calibration has been made.
        /// </summary>
        Valid = 1,

        /// <summary>
        /// Monitor setup is invalid.
        /// </summary>
        InvalidMonitorConfiguration,

        /// <summary>
        /// Calibration is missing or corrupt.
        /// </summary>
        InvalidCalibration,

        /// <summary>
        /// Unknown error (please see the Engine log for details).
        /// </summary>
        UnknownError,
    };
}
