/*
 * Carries the URL of a device and the kind of change made to the device list to event subscribers.
 */
using System;

namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    public class DeviceListChangedEventArgs : EventArgs
    {
        public DeviceListChangedEventArgs(string url, DeviceListChangeType type)
        {
            Url = url;
            Type = type;
        }

        public string Url { get; private set; }
        public DeviceListChangeType Type { get; private set; }
    }
}
