namespace ZalreRia.EyeAssist.Client.Calibration
{
    /// <summary>
    /// How thorough a calibration is: a fast one uses fewer points.
    /// </summary>
    public enum CalibrationType
    {
        Standard,
        Fast
    }
}
