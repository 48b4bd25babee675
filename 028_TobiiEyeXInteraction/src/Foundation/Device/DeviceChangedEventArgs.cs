/*
 * Immutable payload for one device change: the event kind, the device interface class GUID and the
 * device name, fixed by the constructor.
 */
using System;

namespace Tobii.EyeX.Interaction.Foundation.Device
{
    public class DeviceChangedEventArgs : EventArgs
    {
        public DeviceChangedEventArgs(DeviceChangedEventType eventType, Guid deviceClassGuid, string deviceName)
        {
            EventType = eventType;
            DeviceClassGuid = deviceClassGuid;
            DeviceName = deviceName;
        }

        public string DeviceName { get; private set; }
        public Guid DeviceClassGuid { get; private set; }
        public DeviceChangedEventType EventType { get; private set; }

        public override string ToString()
        {
            // Formats as space-separated kind, GUID and name; DeviceWatcher logs this form when it
            // raises DeviceChanged.
            return $"{EventType} {DeviceClassGuid} {DeviceName}";
        }
    }
}
