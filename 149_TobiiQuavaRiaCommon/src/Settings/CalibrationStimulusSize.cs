namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// Calibration stimulus sizes; Large is zero, so Large is the default.
    /// </summary>
    public enum CalibrationStimulusSize
    {
        Large,
        Medium,
        Small
    }
}
