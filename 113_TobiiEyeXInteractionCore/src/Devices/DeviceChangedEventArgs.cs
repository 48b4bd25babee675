/*
 * Carries one device notification: whether a device arrived or was removed, its interface class
 * GUID and its name. ToString joins the three with single spaces for log output.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.Devices
{
    public class DeviceChangedEventArgs : EventArgs
    {
        public string DeviceName { get; private set; }
        public Guid DeviceClassGuid { get; private set; }
        public DeviceChangedEventType EventType { get; private set; }

        public DeviceChangedEventArgs(DeviceChangedEventType eventType, Guid deviceClassGuid, string deviceName)
        {
            EventType = eventType;
            DeviceClassGuid = deviceClassGuid;
            DeviceName = deviceName;
        }

        public override string ToString()
        {
            return $"{EventType} {DeviceClassGuid} {DeviceName}";
        }
    }
}
