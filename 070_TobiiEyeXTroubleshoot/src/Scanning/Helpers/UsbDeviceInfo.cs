/*
 * Holds the hardware ID strings that WMI reports for one Plug and Play device.
 */
namespace Tobii.EyeX.Troubleshoot.Scanning.Helpers
{
    public class UsbDeviceInfo
    {
        public UsbDeviceInfo(string[] hardwareIds)
        {
            HardwareIDs = hardwareIds;
        }

        public string[] HardwareIDs { get; set; }
    }
}
