namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// Calibration stimulus kinds; Point is zero, so Point is the default.
    /// </summary>
    public enum CalibrationStimulusType
    {
        Point,
        Image,
        Video
    }
}
