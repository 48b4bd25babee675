namespace Tobii.Configuration.MonitorMapping.MonitorMappingDevice
{
    /// <summary>
    /// The camera the eye tracker tracks with: none of its own, an external or an internal one.
    /// </summary>
    public enum CameraType
    {
        None,
        External,
        Internal
    }
}
