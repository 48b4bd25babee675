namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// The device status as the local TET service reports it.
    /// </summary>
    public interface ITetServerStatusProvider : IDeviceStatusProvider
    {
    }
}
