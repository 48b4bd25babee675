/*
 * Forwards device toggling to Util.DeviceStateSwitcher behind the IDeviceUtils interface.
 */
using System;

namespace Tobii.Service
{
    internal sealed class DeviceUtils : IDeviceUtils
    {
        public bool ToggleDevice(Func<string, bool> filter, bool enable)
        {
            return Util.DeviceStateSwitcher.ToggleDevice(filter, enable);
        }
    }
}
