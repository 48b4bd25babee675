namespace Briteza.EyeTracking.Core.EyeTracker.DeviceInformation
{
    /// <summary>
    /// What an eye tracker tells about itself; each kind of tracker gives its own form of it.
    /// </summary>
    public interface IEyeTrackerDeviceInformation
    {
    }
}
