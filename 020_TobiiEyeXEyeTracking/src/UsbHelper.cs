/*
 * Lists the hardware ID strings of present devices under the USB enumerator, using the Windows
 * SetupAPI through P/Invoke declarations in Win32Wrapper. The method is a lazy iterator: the
 * device information set and a fixed 1024-byte buffer are obtained when iteration begins. They are
 * released in the finally block when iteration ends or the enumerator is disposed. Each device's
 * SPDRP_HARDWAREID property is read with a size query followed by a read into the buffer, and is
 * returned upper-cased.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Tobii.EyeX.EyeTracking
{
    public class UsbHelper
    {
        /// <summary>
        /// This is compared with the handle's 64-bit value, so the check works for both 32-bit and
        /// 64-bit pointers.
        /// </summary>
        const long INVALID_HANDLE_VALUE = -1;
        /// <summary>
        /// The buffer size is in bytes; a device whose property needs more than this is skipped
        /// rather than read.
        /// </summary>
        const int BUFFER_SIZE = 1024;

        private static class Win32Wrapper
        {
            /// <summary>
            /// These are Win32 error codes, compared against the value from
            /// Marshal.GetLastWin32Error.
            /// </summary>
            public enum WinErrors : long
            {
                ERROR_SUCCESS = 0,
                ERROR_INVALID_FUNCTION = 1,
                ERROR_FILE_NOT_FOUND = 2,
                ERROR_PATH_NOT_FOUND = 3,
                ERROR_TOO_MANY_OPEN_FILES = 4,
                ERROR_ACCESS_DENIED = 5,
                ERROR_INVALID_HANDLE = 6,
                ERROR_ARENA_TRASHED = 7,
                ERROR_NOT_ENOUGH_MEMORY = 8,
                ERROR_INVALID_BLOCK = 9,
                ERROR_BAD_ENVIRONMENT = 10,
                ERROR_BAD_FORMAT = 11,
                ERROR_INVALID_ACCESS = 12,
                ERROR_INVALID_DATA = 13,
                ERROR_OUTOFMEMORY = 14,
                ERROR_INSUFFICIENT_BUFFER = 122,
                ERROR_MORE_DATA = 234,
                ERROR_NO_MORE_ITEMS = 259,
                ERROR_SERVICE_SPECIFIC_ERROR = 1066,
                ERROR_INVALID_USER_BUFFER = 1784,
            } ;

            /// <summary>
            /// These are device registry property codes, passed as the Property argument of
            /// SetupDiGetDeviceRegistryProperty.
            /// </summary>
            public enum SPDRP : int
            {
                SPDRP_DEVICEDESC = 0x00000000,
                SPDRP_HARDWAREID = 0x00000001,
                SPDRP_COMPATIBLEIDS = 0x00000002,
                SPDRP_UNUSED0 = 0x00000003,
                SPDRP_SERVICE = 0x00000004,
                SPDRP_UNUSED1 = 0x00000005,
                SPDRP_UNUSED2 = 0x00000006,
                SPDRP_CLASS = 0x00000007,
                SPDRP_CLASSGUID = 0x00000008,
                SPDRP_DRIVER = 0x00000009,
                SPDRP_CONFIGFLAGS = 0x0000000A,
                SPDRP_MFG = 0x0000000B,
                SPDRP_FRIENDLYNAME = 0x0000000C,
                SPDRP_LOCATION_INFORMATION = 0x0000000D,
                SPDRP_PHYSICAL_DEVICE_OBJECT_NAME = 0x0000000E,
                SPDRP_CAPABILITIES = 0x0000000F,
                SPDRP_UI_NUMBER = 0x00000010,
                SPDRP_UPPERFILTERS = 0x00000011,
                SPDRP_LOWERFILTERS = 0x00000012,
                SPDRP_BUSTYPEGUID = 0x00000013,
                SPDRP_LEGACYBUSTYPE = 0x00000014,
                SPDRP_BUSNUMBER = 0x00000015,
                SPDRP_ENUMERATOR_NAME = 0x00000016,
                SPDRP_SECURITY = 0x00000017,
                SPDRP_SECURITY_SDS = 0x00000018,
                SPDRP_DEVTYPE = 0x00000019,
                SPDRP_EXCLUSIVE = 0x0000001A,
                SPDRP_CHARACTERISTICS = 0x0000001B,
                SPDRP_ADDRESS = 0x0000001C,
                SPDRP_UI_NUMBER_DESC_FORMAT = 0X0000001D,
                SPDRP_DEVICE_POWER_DATA = 0x0000001E,
                SPDRP_REMOVAL_POLICY = 0x0000001F,
                SPDRP_REMOVAL_POLICY_HW_DEFAULT = 0x00000020,
                SPDRP_REMOVAL_POLICY_OVERRIDE = 0x00000021,
                SPDRP_INSTALL_STATE = 0x00000022,
                SPDRP_LOCATION_PATHS = 0x00000023,
            }

            /// <summary>
            /// The Flags attribute lets these values be combined with | into a single Flags
            /// argument for SetupDiGetClassDevs.
            /// </summary>
            [Flags]
            public enum DIGCF : int
            {
                DIGCF_DEFAULT = 0x00000001,
                DIGCF_PRESENT = 0x00000002,
                DIGCF_ALLCLASSES = 0x00000004,
                DIGCF_PROFILE = 0x00000008,
                DIGCF_DEVICEINTERFACE = 0x00000010,
            }

            [DllImport("setupapi.dll", SetLastError = true)]
            public static extern bool SetupDiEnumDeviceInfo(IntPtr DeviceInfoSet, uint MemberIndex, ref SP_DEVINFO_DATA DeviceInfoData);

            [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern bool SetupDiDestroyDeviceInfoList(IntPtr hDevInfo);

            /// <summary>
            /// cbSize is filled from Marshal.SizeOf before each enumeration call, because SetupAPI
            /// checks it against the structure it expects.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct SP_DEVINFO_DATA
            {
                public uint cbSize;
                public Guid ClassGuid;
                public uint DevInst;
                public IntPtr Reserved;
            }

            [DllImport("setupapi.dll", CharSet = CharSet.Auto)]
            public static extern IntPtr SetupDiGetClassDevs(IntPtr ClassGuid, string Enumerator, IntPtr hwndParent, int Flags);

            /// <summary>
            /// SetLastError = true keeps the Win32 error from this call, so the
            /// Marshal.GetLastWin32Error read after the size query sees it.
            /// </summary>
            [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern bool SetupDiGetDeviceRegistryProperty(IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, uint Property, ref uint PropertyRegDataType, IntPtr PropertyBuffer, uint PropertyBufferSize, ref uint RequiredSize);
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Enumeration logic is involved, therefore a method should be used instead")]
        public static IEnumerable<string> EnumerateUsbDevicesHardwareIds()
        {
            // Because this is an iterator, even this allocation waits until the first MoveNext; it
            // sits before the try so the finally block can always free it.
            IntPtr deviceInfoBuffer = Marshal.AllocHGlobal(BUFFER_SIZE);
            IntPtr hardwareDevInfoSet = IntPtr.Zero;

            try
            {
                // A null class GUID with DIGCF_ALLCLASSES and the enumerator "USB" selects devices
                // of any setup class under USB, and DIGCF_PRESENT limits that to devices currently
                // attached.
                hardwareDevInfoSet = Win32Wrapper.SetupDiGetClassDevs(IntPtr.Zero, "USB", IntPtr.Zero,
                                                                      (int)(Win32Wrapper.DIGCF.DIGCF_PRESENT |
                                                                            Win32Wrapper.DIGCF.DIGCF_ALLCLASSES));

                // check if valid handle was returned
                if (hardwareDevInfoSet.ToInt64() == INVALID_HANDLE_VALUE)
                {
                    // yield break still runs the finally block, which frees the buffer.
                    yield break;
                }

                uint deviceIndex = 0;
                while (true)
                {
                    uint dataLength = 0;
                    uint dataType = 0;

                    var deviceInfoData = new Win32Wrapper.SP_DEVINFO_DATA();
                    deviceInfoData.cbSize = (uint)Marshal.SizeOf(deviceInfoData);

                    // A failed call, including the one for the index just past the last device,
                    // ends the loop.
                    if (!Win32Wrapper.SetupDiEnumDeviceInfo(hardwareDevInfoSet, deviceIndex, ref deviceInfoData))
                    {
                        break;
                    }

                    // A null buffer of size 0 only asks for the needed size: the call fails with
                    // ERROR_INSUFFICIENT_BUFFER and writes the required byte count into
                    // dataLength.
                    Win32Wrapper.SetupDiGetDeviceRegistryProperty(hardwareDevInfoSet, ref deviceInfoData, (uint)Win32Wrapper.SPDRP.SPDRP_HARDWAREID, ref dataType, IntPtr.Zero, 0, ref dataLength);
                    var result = (Win32Wrapper.WinErrors)Marshal.GetLastWin32Error();

                    // For example, a hardware ID list needing 1500 bytes does not fit the
                    // 1024-byte buffer, so that device is skipped instead of being read partly.
                    if (result == Win32Wrapper.WinErrors.ERROR_INSUFFICIENT_BUFFER && dataLength > BUFFER_SIZE)
                    {
                        deviceIndex++;
                        continue;
                    }
                    // Any other error from the size query skips the device; otherwise the second
                    // call reads the property into the buffer.
                    if (result == Win32Wrapper.WinErrors.ERROR_INSUFFICIENT_BUFFER && Win32Wrapper.SetupDiGetDeviceRegistryProperty(hardwareDevInfoSet, ref deviceInfoData, (uint)Win32Wrapper.SPDRP.SPDRP_HARDWAREID, ref dataType, deviceInfoBuffer, BUFFER_SIZE, ref dataLength))
                    {
                        // The hardware ID property is a multi-string, and PtrToStringAuto stops at
                        // the first null character, so only the first ID of each device is
                        // returned.
                        var deviceHardwareID = Marshal.PtrToStringAuto(deviceInfoBuffer);
                        if (deviceHardwareID != null)
                        {
                            yield return deviceHardwareID.ToUpperInvariant();
                        }
                    }
                    // The index advances on every path, so a device that yields nothing does not
                    // stop the scan.
                    deviceIndex++;
                }

            }
            finally
            {
                // This runs when the loop ends, on yield break, or when a caller such as LINQ Any
                // disposes the enumerator early.
                Win32Wrapper.SetupDiDestroyDeviceInfoList(hardwareDevInfoSet);
                Marshal.FreeHGlobal(deviceInfoBuffer);
            }
        }
    }
}
