namespace Tobii.Configuration.Common.Calibration
{
    /// <summary>
    /// The kind of calibration session being run.
    /// </summary>
    public enum CalibrationType
    {
        Recalibration,
        NewProfile,
        GuestCalibration,
        QuickCalibration,
        StandaloneCalibration
    }
}
