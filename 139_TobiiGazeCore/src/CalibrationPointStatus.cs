namespace Tobii.Gaze.Core
{
    /// <summary>
    /// The CalibrationPointStatus enumeration specifies the status of a calibration.
    /// The CalibrationPointStatus describes whether a calibration point was successfully
    /// computed and also if it was used in the calibration.
    /// </summary>
    public enum CalibrationPointStatus
    {
        /// <summary>
        /// The calibration point failed or is invalid. Could not be used to compute a valid calibration.
        /// </summary>
        CalibrationPointFailedOrInvalid = -1,

        /// <summary>
        /// Indicates that this calibration point was valid but not used in the calibration computation. This calibration
        /// is probably from another eye tracker then the one being computed for.
        /// </summary>
        CalibrationPointValidButNotUsedInCalibration = 0,

        /// <summary>
        /// Indicates that a calibration point is valid and used in the calibration computation.
        /// </summary>
        CalibrationPointValidAndUsedInCalibration = 1
    }
}
