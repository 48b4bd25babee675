/*
 * Holds one driver's description, device ID and version, which are fixed at construction, plus a
 * store install date that stays settable so it can be filled in after the driver is found.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public class WindowsDriverInfo
    {
        public WindowsDriverInfo(string deviceDescription = "", string deviceId = "", string version = "",
            DateTime installTime = default(DateTime))
        {
            DeviceDescription = deviceDescription;
            DeviceId = deviceId;
            Version = version;
            DriverStoreInstallDate = installTime;
        }

        public string DeviceDescription { get; }
        public string Version { get; }
        public string DeviceId { get; }
        public DateTime DriverStoreInstallDate { get; set; }
    }
}
