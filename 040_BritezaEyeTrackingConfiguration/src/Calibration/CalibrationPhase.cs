namespace Briteza.EyeTracking.Configuration.Calibration
{
    /// <summary>
    /// Used for defining the phase of the calibration procedure.
    /// </summary>
    public enum CalibrationPhase
    {
        /// <summary>
        /// The calibration procedure is about to start.
        /// </summary>
        Start,

        /// <summary>
        /// The calibration procedure is in the phase where data is being collected from the eye tracker.
        /// </summary>
        CollectData,

        /// <summary>
        /// The calibration procedures is in the last phase where the calibration data is being retrieved and applied.
        /// </summary>
        Apply,

        /// <summary>
        /// The calibration procedures is about to stop.
        /// </summary>
        Stop,
    }
}
