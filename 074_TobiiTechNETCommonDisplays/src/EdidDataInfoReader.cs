using System;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    /// Reads the EDID block that Windows keeps in a monitor's "Device Parameters" registry key and
    /// picks the native resolution, size and identifiers out of it.
    /// </summary>
    public class EdidDataInfoReader : IEdidDataInfoReader
    {
        private const string EnumKey = @"SYSTEM\CurrentControlSet\Enum\";
        private const string DeviceParametersKey = @"Device Parameters";
        private const string EdidValueName = "EDID";
        private const int EdidBlockLength = 128;

        public byte[] ReadRawEdidDataInfo(IntPtr hDevInfo, ref WinApi.SP_DEVINFO_DATA deviceInfoData)
        {
            var handle = WinApi.SetupDiOpenDevRegKey(hDevInfo, ref deviceInfoData, SetupApiFacade.DICS_FLAG_GLOBAL, 0,
                SetupApiFacade.DIREG_DEV, SetupApiFacade.KEY_READ);
            if (handle == new IntPtr(SetupApiFacade.INVALID_HANDLE_VALUE))
            {
                return null;
            }

            using (var key = RegistryKey.FromHandle(new SafeRegistryHandle(handle, true)))
            {
                return key.GetValue(EdidValueName) as byte[];
            }
        }

        /// <summary>
        /// A monitor device path (\\?\DISPLAY#...#{guid}) is turned into the instance id first.
        /// Null when the monitor has no EDID value.
        /// </summary>
        public byte[] ReadRawEdidDataInfo(string deviceInstanceId)
        {
            var instanceId = deviceInstanceId.Contains("#")
                ? DisplaySettingsInfo.MonitorPathToInstanceName(deviceInstanceId)
                : deviceInstanceId;
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(EnumKey + instanceId + "\\" + DeviceParametersKey))
            {
                return key?.GetValue(EdidValueName) as byte[];
            }
        }

        public EdidDataInfo ReadEdidDataInfo(IntPtr hDevInfo, ref WinApi.SP_DEVINFO_DATA deviceInfoData)
        {
            return Parse(ReadRawEdidDataInfo(hDevInfo, ref deviceInfoData));
        }

        public EdidDataInfo ReadEdidDataInfo(string deviceInstanceId)
        {
            return Parse(ReadRawEdidDataInfo(deviceInstanceId));
        }

        /// <summary>
        /// Null when there is no full 128-byte base block.
        /// </summary>
        public static EdidDataInfo Parse(byte[] edid)
        {
            if (edid == null || edid.Length < EdidBlockLength)
            {
                return null;
            }

            // Bytes 21 and 22 hold the maximum image size in cm.
            var sizeHint = new Size(edid[21], edid[22]);

            // The first detailed timing descriptor, at byte 54, is the preferred (native) mode:
            // each active count is a low byte plus four high bits from a shared byte.
            var nativeResolution = new Size(
                edid[56] | ((edid[58] & 0xF0) << 4),
                edid[59] | ((edid[61] & 0xF0) << 4));

            return new EdidDataInfo(
                ReadSerialNumberDescriptor(edid),
                sizeHint,
                nativeResolution,
                edid.Skip(12).Take(6).ToArray(),
                edid.Skip(8).Take(10).ToArray());
        }

        /// <summary>
        /// The text of the display serial number descriptor (tag 0xFF) among the four 18-byte
        /// descriptors; empty when there is none.
        /// </summary>
        private static string ReadSerialNumberDescriptor(byte[] edid)
        {
            for (var offset = 54; offset < 126; offset += 18)
            {
                if (edid[offset] == 0 && edid[offset + 1] == 0 && edid[offset + 3] == 0xFF)
                {
                    // Up to 13 characters, ended by a line feed and padded with spaces.
                    var text = Encoding.ASCII.GetString(edid, offset + 5, 13);
                    var end = text.IndexOf('\n');
                    return (end < 0 ? text : text.Substring(0, end)).Trim();
                }
            }

            return string.Empty;
        }
    }
}
