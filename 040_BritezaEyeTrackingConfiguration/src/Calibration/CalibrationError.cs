namespace Briteza.EyeTracking.Configuration.Calibration
{
    /// <summary>
    /// Defines an enumerator used to contain possible error codes for the <see cref="CalibrationFailureResultEventArgs"/> event.
    /// </summary>
    public enum CalibrationError
    {
        /// <summary>
        /// An unknown error.
        /// </summary>
        Unknown,

        /// <summary>
        /// The interaction against the eye tracker didn't work.
        /// </summary>
        Connection,
    }
}
