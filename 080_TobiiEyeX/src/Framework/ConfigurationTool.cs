namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Describes a configuration tool that can be lauched via <see cref="EyeXHost.LaunchConfigurationTool" />.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum ConfigurationTool
    {
        /// <summary>
        /// Launches EyeX Settings.
        /// </summary>
        EyeXSettings = 0x1,

        /// <summary>
        /// Launches desktop calibration.
        /// </summary>
        Recalibrate = 0x2,

        /// <summary>
        /// Launches remote calibration.
        /// </summary>
        GuestCalibration = 0x3,

        /// <summary>
        /// Launches EyeX Settings and creates a new profile.
        /// </summary>
        CreateNewProfile = 0x4,

        /// <summary>
        /// Launches EyeX Settings and runs the eye tracking test.
        /// </summary>
        TestEyeTracking = 0x5,

        /// <summary>
        /// Launches connection troubleshooting.
        /// </summary>
        Diagnostics = 0x6,

        /// <summary>
        /// For internal use only.
        /// </summary>
        SetupDisplay = 0x00989680,

        /// <summary>
        /// For internal use only.
        /// </summary>
        EyePosition,

        /// <summary>
        /// For internal use only.
        /// </summary>
        EyeCapture,

        /// <summary>
        /// For internal use only.
        /// </summary>
        FirmwareUpgrade,

        /// <summary>
        /// For internal use only.
        /// </summary>
        CheckForUpdates,

        /// <summary>
        /// Launches retail calibration.
        /// </summary>
        RetailCalibration
    }
}
