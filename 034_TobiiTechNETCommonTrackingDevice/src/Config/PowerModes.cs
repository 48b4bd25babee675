namespace Tobii.Tech.NETCommon.TrackingDevice.Config
{

    /// <summary>
    /// Two power transitions, Suspend and Resume, as reported through configuration events.
    /// </summary>
    public enum PowerModes
    {
        Suspend,
        Resume
    }
}
