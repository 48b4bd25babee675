namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// Constants that specifies what type of calibration to perform.
    /// </summary>
    public enum CalibrationPattern
    {
        /// <summary>
        /// Performs a default calibration, which may depend on the type of head movement detection used.
        /// </summary>
        Default,

        /// <summary>
        /// Performs a 1-point calibration.
        /// </summary>
        OnePoint,

        /// <summary>
        /// Performs a 2-point horizontal calibration.
        /// </summary>
        TwoPoints,

        /// <summary>
        /// Performs a 5-point calibration.
        /// </summary>
        FivePoints,

        /// <summary>
        /// Performs a 9-point calibration.
        /// </summary>
        NinePoints,
    }
}
