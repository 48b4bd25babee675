namespace Tobii.Configuration.MonitorMapping
{
    /// <summary>
    /// The eye tracker models the display setup has a picture for.
    /// </summary>
    public enum EyeTrackerModel
    {
        G6Small,
        G6Large,
        H5,
        EyeTracker5,
        EyeMobilePlus,
        PCEyePlus,
        PCEyeGo,
        PCEye5,
        Awareness
    }
}
