using System;

namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// Interface for managing and relaying device status information
    /// over to the current eye tracker instance
    /// </summary>
    public interface IDeviceStatusManager : IDisposable
    {
        /// <summary>
        /// Raised when the device state changes, for listeners that track the current device.
        /// </summary>
        event EventHandler<DeviceState> DeviceStateChanged;
        DeviceState DeviceState { get; set; }
        void SetDeviceInfo(EyeTrackerInfo info);
        void SetDeviceGeneration(string generation);
    }
}
