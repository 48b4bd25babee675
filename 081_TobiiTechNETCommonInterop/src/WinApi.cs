namespace Tobii.Tech.NETCommon.Interop
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Win32 definitions shared by several libraries (the facades derive from it, so their nested
    /// names reach these types too), and the SetupAPI calls used to enumerate monitors.
    /// </summary>
    public abstract class WinApi
    {
        private const string SetupApiDll = "setupapi.dll";

        /// <summary>
        /// Only devices present in the system are returned.
        /// </summary>
        public const int DIGCF_PRESENT = 0x2;

        /// <summary>
        /// Device setup class of monitors; a field, since SetupDiGetClassDevs takes it by reference.
        /// </summary>
        public static Guid GUID_DEVCLASS_MONITOR = new Guid("4D36E96E-E325-11CE-BFC1-08002BE10318");

        /// <summary>
        /// The native OSVERSIONINFOEXW struct; OsVersionInfoSize must hold its marshalled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct OsVersionInfoEx
        {
            public int OsVersionInfoSize;
            public int MajorVersion;
            public int MinorVersion;
            public int BuildNumber;
            public int PlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string CSDVersion;
            public short ServicePackMajor;
            public short ServicePackMinor;
            public short SuiteMask;
            public byte ProductType;
            public byte Reserved;
        }

        /// <summary>
        /// The native SP_DEVINFO_DATA struct; cbSize must hold its marshalled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SP_DEVINFO_DATA
        {
            public int cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;
        }

        /// <summary>
        /// Device capability bits (CM_DEVCAP_*) read from the SPDRP_CAPABILITIES property.
        /// </summary>
        [Flags]
        public enum DeviceCapabilitiesFlags : long
        {
            LockSupported = 0x1,
            EjectSupported = 0x2,
            Removable = 0x4,
            DockDevice = 0x8,
            UniqueId = 0x10,
            SilentInstall = 0x20,
            RawDeviceOk = 0x40,
            SurpriseRemovalOk = 0x80,
            HardwareDisabled = 0x100,
            NonDynamic = 0x200
        }

        [DllImport(SetupApiDll, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, int enumerator, IntPtr hwndParent, int flags);

        [DllImport(SetupApiDll, SetLastError = true)]
        public static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, int memberIndex, ref SP_DEVINFO_DATA deviceInfoData);

        [DllImport(SetupApiDll, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, int property, ref int propertyRegDataType, IntPtr propertyBuffer, int propertyBufferSize, ref int requiredSize);

        [DllImport(SetupApiDll, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiGetDeviceInstanceId(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, IntPtr deviceInstanceId, int deviceInstanceIdSize, ref int requiredSize);

        [DllImport(SetupApiDll, SetLastError = true)]
        public static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        /// <summary>
        /// Opens a device's registry key (see the SetupApiFacade constants for the arguments).
        /// </summary>
        /// <returns>The key handle, or INVALID_HANDLE_VALUE</returns>
        [DllImport(SetupApiDll, SetLastError = true)]
        public static extern IntPtr SetupDiOpenDevRegKey(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, int scope, int hwProfile, int keyType, int samDesired);
    }
}
