namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    ///     Specifies possible values for a device readiness state.
    /// </summary>
    public enum DeviceReadiness
    {
        /// <summary>
        ///     Device is malfunctioning.
        /// </summary>
        Malfunctioning = 0,

        /// <summary>
        ///     Device waits firmware upgrade.
        /// </summary>
        WaitingForFirmwareUpgrade = 1,

        /// <summary>
        ///     Device firmware is upgrading.
        /// </summary>
        UpgradingFirmware = 2,

        /// <summary>
        ///     Device waits for setting up a display area.
        /// </summary>
        WaitingForDisplayArea = 3,

        /// <summary>
        ///     Device waits for calibration.
        /// </summary>
        WaitingForCalibration = 4,

        /// <summary>
        ///     Device is calibrating.
        /// </summary>
        Calibrating = 5,

        /// <summary>
        ///     Device is ready.
        /// </summary>
        Ready = 6,

        /// <summary>
        ///     Device is paused.
        /// </summary>
        Paused = 7
    }
}
