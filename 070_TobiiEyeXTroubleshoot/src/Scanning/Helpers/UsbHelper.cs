/*
 * Reads USB information from Windows. One method uses a WMI query to list the hardware IDs of
 * matching Plug and Play devices. The other writes a dump of the native USB device tree to the log
 * folder and adds the file to the package file list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers.NativeUSB;
using Tobii.EyeX.Troubleshoot.Utils;

namespace Tobii.EyeX.Troubleshoot.Scanning.Helpers
{
    public class UsbHelper : IUsbHelper
    {
        public List<string> ConnectedEyeTrackersHardwareIds()
        {
            var usbDeviceList = new List<UsbDeviceInfo>();

            using (var MOS1 = new System.Management.ManagementObjectSearcher("Select * From Win32_PNPEntity"))
            using (var MOC = MOS1.Get())
            {
                foreach (var o in MOC)
                {
                    var MO = (ManagementObject)o;
                    usbDeviceList.Add(new UsbDeviceInfo((String[])(MO.GetPropertyValue("HardwareID"))));
                }
            }

            // Devices with no HardwareID property are dropped. Only the first ID of each device is
            // matched, against the substring VID_2104.
            return usbDeviceList
                .Where(x => x.HardwareIDs != null)
                .Select(x => x.HardwareIDs[0]).ToList()
                .Where(x => x.Contains("VID_2104"))
                .ToList();
        }
        public bool GetUsbDevicesTree()
        {
            try
            {
                // Constructing USBBus enumerates the controllers at once, so the whole tree exists
                // before PrintDevice renders it.
                var bus = new USBBus();
                var fileContents = bus.PrintDevice();

                var path = Path.Combine(FilePathUtil.GetLogFilePath(), "USBDeviceTree.txt");
                var directory = new DirectoryInfo(Path.GetDirectoryName(path));

                if (directory.Exists == false)
                {
                    directory.Create();
                }

                File.WriteAllText(path, fileContents);
                // Adds the written file to Packager.Files next to the other collected output.
                Packager.Files.Add(path);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including WMI, native or file errors, is printed to the console and
                // reported as false instead of being thrown.
                Console.WriteLine(ex);
                return false;
            }
        }
    }
}
