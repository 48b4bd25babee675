namespace Tobii.Configuration.Common.Calibration
{
    /// <summary>
    /// Which eye or eyes a calibration profile tracks; None when it is not known.
    /// </summary>
    public enum TrackedEyes
    {
        None,
        Left,
        Right,
        Both
    }
}
