using System;
using Briteza.EyeTracking.Core.EyeTracker.DeviceInformation;

namespace Briteza.EyeTracking.Core.EyeTracker
{
    /// <summary>
    /// Carries an eye tracker's new connection state and, while connected, its device information.
    /// </summary>
    public class ConnectionChangedEventArgs : EventArgs
    {
        public ConnectionChangedEventArgs(bool connected, IEyeTrackerDeviceInformation deviceInformation)
        {
            Connected = connected;
            DeviceInformation = deviceInformation;
        }

        public bool Connected { get; }

        public IEyeTrackerDeviceInformation DeviceInformation { get; }
    }
}
