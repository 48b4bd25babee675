/*
 * Keeps the set of vendor and product ID pairs found in the Plug and Play device ID strings that
 * WMI reports, and answers whether a given pair is present. Refresh runs a WMI query over
 * Win32_PnPEntity, parses each device ID for "VID_" followed by four hex digits and then "PID_"
 * followed by four hex digits, and replaces the stored set only when its contents differ. It
 * returns whether the set changed. FindDevice reads the most recently stored set, so it reports
 * nothing until Refresh has run at least once.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Device
{
    internal class DeviceDiscovery : IDeviceDiscovery
    {
        /// <summary>
        /// Serializes the compare-and-replace in Refresh, so two refreshes running at once cannot
        /// interleave the check and the swap.
        /// </summary>
        private readonly object _lock = new object();
        private HashSet<DeviceIdentifier> _devices = new HashSet<DeviceIdentifier>();

        public bool Refresh()
        {
            // The WMI query runs before the lock is taken, so a slow query does not hold the lock.
            var devices = FindDevices();

            // Did the device list change?
            lock (_lock)
            {
                // SetEquals compares contents and ignores order, so an unchanged device list keeps
                // the old set and reports false.
                if (_devices.SetEquals(devices))
                {
                    return false;
                }
                // The field gets a new set rather than having the old one edited, so code already
                // holding the old reference still sees a complete set.
                _devices = devices;
            }

            return true;
        }

        public bool FindDevice(ushort vid, ushort pid)
        {
            return FindDevice(new DeviceIdentifier(vid, pid));
        }

        public bool FindDevice(DeviceIdentifier deviceIdentifier)
        {
            return _devices.Contains(deviceIdentifier);
        }

        private static HashSet<DeviceIdentifier> FindDevices()
        {
            var devices = new HashSet<DeviceIdentifier>();

            FindDevices("Win32_PnPEntity", "deviceid", devices);

            return devices;
        }

        private static void FindDevices(string managementObjectKey, string property, ISet<DeviceIdentifier> result)
        {
            using (var searcher = new ManagementObjectSearcher($"select {property} from {managementObjectKey}"))
            using (var collection = searcher.Get())
            {
                foreach (var o in collection)
                {
                    using (o)
                    {
                        var deviceIdentifier = (string) o[property];
                        if (TryParseDeviceIdentifier(deviceIdentifier, out var device) && !result.Contains(device))
                        {
                            result.Add(device);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Succeeds only when "PID_" appears after the VID digits. For example,
        /// "USB\VID_046D&amp;PID_C337\X" gives Vid 0x046D and Pid 0xC337 and returns true. A null
        /// string, a missing prefix or bad hex gives false and an identifier of whatever was parsed
        /// before the failure, with unparsed parts left at 0.
        /// </summary>
        internal static bool TryParseDeviceIdentifier(string deviceId, out DeviceIdentifier deviceIdentifier)
        {
            int index = -1;
            ushort vid = 0;
            ushort pid = 0;
            if (deviceId != null)
            {
                index = TryParsePrefixedUint16("VID_", 0,     deviceId, 4, out vid);
                if (index >= 0)
                {
                    // The PID search starts where the VID digits ended, so a "PID_" that occurs
                    // before "VID_" is not found.
                    index = TryParsePrefixedUint16("PID_", index, deviceId, 4, out pid);
                }
            }
            deviceIdentifier = new DeviceIdentifier(vid, pid);
            return index >= 0;
        }

        private static int TryParsePrefixedUint16(string prefix, int index, string source, int numberCharLength, out ushort result)
        {
            // Ordinal search is case-sensitive, so lowercase "vid_" does not match.
            index = source.IndexOf(prefix, index, StringComparison.Ordinal);
            if (index >= 0)
            {
                index += prefix.Length;
                // Requires all four digit characters to exist, so Substring cannot run past the
                // end of the string.
                if (index + numberCharLength <= source.Length)
                {
                    var hex = source.Substring(index, numberCharLength);
                    try
                    {
                        // Convert.ToUInt16 with base 16 throws FormatException on non-hex
                        // characters. That case falls through to return -1 with a result of 0.
                        result = Convert.ToUInt16(hex, 16);
                        return index + numberCharLength;
                    }
                    catch (FormatException)
                    {
                        // no-op
                    }
                }
            }
            result = 0;
            return -1;
        }
    }
}
