using System;

namespace Tobii.Service
{
    interface IDeviceUtils
    {
        /// <summary>Toggle the "enabled" state of all capture devices given by filter.</summary>
        /// <param name="filter">A delegate that is called for each device to see if it matches the given filter criteria.</param>
        /// <param name="enable">Indicates whether devices should be enabled or disabled</param>
        /// <returns>A bool indicating whether devices were toggled, or not</returns>
        bool ToggleDevice(Func<string, bool> filter, bool enable);
    }

    /// <summary>
    /// Thin wrapper over Util.DeviceStateSwitcher so handlers can take IDeviceUtils and be given a
    /// substitute instead of touching real devices.
    /// </summary>
    internal sealed class DeviceUtils : IDeviceUtils
    {
        public bool ToggleDevice(Func<string, bool> filter, bool enable)
        {
            return Util.DeviceStateSwitcher.ToggleDevice(filter, enable);
        }
    }
}
