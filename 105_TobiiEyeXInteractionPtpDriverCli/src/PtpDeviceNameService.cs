/*
 * Finds the device path of the first present interface registered under a fixed interface class
 * GUID, using the Configuration Manager API in two steps: ask for the list size, then fetch the
 * list into a char buffer of that size. The list comes back as strings separated by null
 * characters, which are split and the first kept. Errors from either call become Win32Exceptions,
 * which TryGetDeviceName catches and stores in LastError.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Tobii.EyeX.Interaction.PtpDriverClient
{
    public class PtpDeviceNameService : IPtpDeviceNameService
    {
        [Flags]
        private enum DeviceInterfaceListType : uint
        {
            /// <summary>
            /// Zero asks only for interfaces that are currently present.
            /// </summary>
            Present = 0
        }

        private static class Native
        {
            private const string Dll = "CfgMgr32.dll";

            [DllImport(Dll, EntryPoint = "CM_Get_Device_Interface_List_Size", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern uint CM_Get_Device_Interface_List_Size(out uint size,
                ref Guid interfaceClassGuid, string deviceId, DeviceInterfaceListType flags);

            [DllImport(Dll, EntryPoint = "CM_Get_Device_Interface_List", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern uint CM_Get_Device_Interface_List(ref Guid interfaceClassGuid, string deviceId,
                char[] buffer, uint bufferLength, DeviceInterfaceListType flags);
        }

        private static readonly Guid DeviceInterfaceGuid = new Guid("4C238AB1-6662-4D41-BE7B-267885CBE772");

        /// <summary>
        /// Set only when a lookup throws and not cleared on success, so it can describe an earlier
        /// failure.
        /// </summary>
        public Exception LastError { get; private set; }

        public bool TryGetDeviceName(out string deviceName)
        {
            try
            {
                deviceName = GetDeviceName();
                // A null name, meaning no interface was found, returns false without setting
                // LastError.
                return deviceName != null;
            }
            catch (Exception exception)
            {
                LastError = exception;
                deviceName = null;
                return false;
            }
        }

        private static string GetDeviceName()
        {
            var deviceInterfaceListSize = GetDeviceInterfaceListSizeFor(DeviceInterfaceGuid);

            // A zero size ends the lookup early; an empty list after splitting is handled below.
            if (deviceInterfaceListSize == 0)
            {
                return null;
            }

            var allDeviceInterfaces = GetAllDeviceInterfacesFor(DeviceInterfaceGuid, deviceInterfaceListSize);

            if (allDeviceInterfaces.Length == 0)
            {
                return null;
            }

            // With several matching interfaces, only the first in the list is used.
            return allDeviceInterfaces[0];
        }

        private static uint GetDeviceInterfaceListSizeFor(Guid interfaceGuid)
        {
            uint bufferSize;
            var result = Native.CM_Get_Device_Interface_List_Size(out bufferSize, ref interfaceGuid, null, DeviceInterfaceListType.Present);

            // A CONFIGRET result of 0 means success. Any other value is turned into a
            // Win32Exception carrying the CONFIGRET code.
            if (result != 0)
            {
                throw new Win32Exception((int)result, "Configuration Manager call failed with CONFIGRET " + result);
            }

            return bufferSize;
        }

        private static string[] GetAllDeviceInterfacesFor(Guid interfaceGuid, uint bufferSize)
        {
            // bufferSize counts characters, matching the char[] element type and the Unicode
            // charset of the import.
            var deviceList = new char[bufferSize];

            var result = Native.CM_Get_Device_Interface_List(ref interfaceGuid, null, deviceList, bufferSize, DeviceInterfaceListType.Present);

            if (result != 0)
            {
                throw new Win32Exception((int)result, "Configuration Manager call failed with CONFIGRET " + result);
            }

            // The list is null-separated with trailing nulls; RemoveEmptyEntries drops the empty
            // pieces, so "A\0B\0\0" gives ["A", "B"].
            return new string(deviceList).Split(new char[1] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
