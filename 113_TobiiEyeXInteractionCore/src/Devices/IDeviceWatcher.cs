/*
 * Raises DeviceChanged when a device arrives or is removed; None is the enum's zero default.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.Devices
{
    public interface IDeviceWatcher
    {
        event EventHandler<DeviceChangedEventArgs> DeviceChanged;
    }

    public enum DeviceChangedEventType
    {
        None,
        Arrival,
        RemoveComplete
    }
}
