using System.Collections.Generic;

namespace Tobii.EyeX.Common.Usb
{
    /// <summary>
    /// USB device constants.
    /// </summary>
    public static class UsbDeviceConstants
    {
        /// <summary>
        /// Contains device instance ids for supported devices.
        /// </summary>
        public static readonly List<string> SupportedDevices = new List<string>
        {
            "VID_2104&PID_",
            "VID_1038&PID_1501",
            "VID_1038&PID_1502",
            "VID_1038&PID_1503",
            "VID_0BDA&PID_58C2",
            "VID_0525"
        };
    }
}
