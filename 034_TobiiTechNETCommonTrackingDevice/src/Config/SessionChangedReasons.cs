namespace Tobii.Tech.NETCommon.TrackingDevice.Config
{

    /// <summary>
    /// Two session transitions, Lock and Unlock, as reported through configuration events.
    /// </summary>
    public enum SessionChangedReasons
    {
        Lock,
        Unlock,
    }
}
