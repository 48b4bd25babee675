namespace Briteza.EyeTracking.Core.EyeTracker.DeviceInformation
{
    /// <summary>
    /// The device information of a stream-engine eye tracker.
    /// </summary>
    public interface ITobiiEyeTrackerDeviceInformation : IEyeTrackerDeviceInformation
    {
        string SerialNumber { get; }
    }
}
