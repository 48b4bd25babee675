namespace Tobii.Tech.NETCommon.TrackingDevice.Config
{

    /// <summary>
    /// Which eye or eyes a profile tracks.
    /// </summary>
    public enum TrackedEyes
    {
        TrackBothEyes,
        TrackOnlyLeftEye,
        TrackOnlyRightEye
    }
}
