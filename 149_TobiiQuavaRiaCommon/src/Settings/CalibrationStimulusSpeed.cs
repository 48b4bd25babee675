namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// Stimulus speeds from fastest to slowest; Fastest is the zero default.
    /// </summary>
    public enum CalibrationStimulusSpeed
    {
        Fastest,
        Fast,
        Medium,
        Slow,
        Slowest
    }
}
