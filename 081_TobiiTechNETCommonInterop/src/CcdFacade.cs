namespace Tobii.Tech.NETCommon.Interop
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A facade class wrapping the connecting and configuring displays (CCD) calls of the User32 dll
    /// </summary>
    public abstract class CcdFacade
    {
        /// <summary>
        /// Which paths QueryDisplayConfig and GetDisplayConfigBufferSizes report.
        /// </summary>
        [Flags]
        public enum QUERY_DEVICE_CONFIG_FLAGS : uint
        {
            QDC_ALL_PATHS = 0x00000001,
            QDC_ONLY_ACTIVE_PATHS = 0x00000002,
            QDC_DATABASE_CURRENT = 0x00000004
        }

        public enum DISPLAYCONFIG_DEVICE_INFO_TYPE : uint
        {
            DISPLAYCONFIG_DEVICE_INFO_GET_SOURCE_NAME = 1,
            DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME = 2
        }

        public enum DISPLAYCONFIG_ROTATION : uint
        {
            DISPLAYCONFIG_ROTATION_IDENTITY = 1,
            DISPLAYCONFIG_ROTATION_ROTATE90 = 2,
            DISPLAYCONFIG_ROTATION_ROTATE180 = 3,
            DISPLAYCONFIG_ROTATION_ROTATE270 = 4
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct LUID
        {
            public uint LowPart;
            public int HighPart;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_RATIONAL
        {
            public uint Numerator;
            public uint Denominator;
        }

        /// <summary>
        /// The source (the desktop surface, one per screen) of a path.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_PATH_SOURCE_INFO
        {
            public LUID adapterId;
            public uint id;
            public uint modeInfoIdx;
            public uint statusFlags;
        }

        /// <summary>
        /// The target (the monitor) of a path.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_PATH_TARGET_INFO
        {
            public LUID adapterId;
            public uint id;
            public uint modeInfoIdx;
            public uint outputTechnology;
            public DISPLAYCONFIG_ROTATION rotation;
            public uint scaling;
            public DISPLAYCONFIG_RATIONAL refreshRate;
            public uint scanLineOrdering;
            public int targetAvailable;
            public uint statusFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_PATH_INFO
        {
            public DISPLAYCONFIG_PATH_SOURCE_INFO sourceInfo;
            public DISPLAYCONFIG_PATH_TARGET_INFO targetInfo;
            public uint flags;
        }

        /// <summary>
        /// The source or target mode of a mode entry, kept as its 48 raw bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 48)]
        public struct DISPLAYCONFIG_MODE_INFO_UNION
        {
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_MODE_INFO
        {
            public uint infoType;
            public uint id;
            public LUID adapterId;
            public DISPLAYCONFIG_MODE_INFO_UNION modeInfo;
        }

        /// <summary>
        /// size must hold the marshalled size of the request that embeds this header.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_DEVICE_INFO_HEADER
        {
            public DISPLAYCONFIG_DEVICE_INFO_TYPE type;
            public uint size;
            public LUID adapterId;
            public uint id;
        }

        /// <summary>
        /// Answer to a GET_SOURCE_NAME request: the GDI name of the screen, as \\.\DISPLAY1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DISPLAYCONFIG_SOURCE_DEVICE_NAME
        {
            public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string viewGdiDeviceName;
        }

        /// <summary>
        /// Answer to a GET_TARGET_NAME request: the monitor's names and device path.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DISPLAYCONFIG_TARGET_DEVICE_NAME
        {
            public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
            public uint flags;
            public uint outputTechnology;
            public ushort edidManufactureId;
            public ushort edidProductCodeId;
            public uint connectorInstance;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string monitorFriendlyDeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string monitorDevicePath;
        }

        /// <summary>
        /// Gets the number of paths and modes a QueryDisplayConfig call with the same flags needs room for.
        /// </summary>
        /// <returns>A Win32 error code, zero on success</returns>
        public abstract int GetDisplayConfigBufferSizes(QUERY_DEVICE_CONFIG_FLAGS flags, out uint numPathArrayElements, out uint numModeInfoArrayElements);

        /// <summary>
        /// Fills the arrays and sets the counts to the number of entries filled.
        /// </summary>
        /// <returns>A Win32 error code, zero on success</returns>
        public abstract int QueryDisplayConfig(QUERY_DEVICE_CONFIG_FLAGS flags, ref uint numPathArrayElements, DISPLAYCONFIG_PATH_INFO[] pathArray,
            ref uint numModeInfoArrayElements, DISPLAYCONFIG_MODE_INFO[] modeInfoArray, IntPtr currentTopologyId);

        /// <returns>A Win32 error code, zero on success</returns>
        public abstract int DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_SOURCE_DEVICE_NAME sourceName);

        /// <returns>A Win32 error code, zero on success</returns>
        public abstract int DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_TARGET_DEVICE_NAME targetName);
    }

    /// <summary>
    /// A implementation for the CCD calls of the User32 dll
    /// </summary>
    public sealed class Ccd : CcdFacade
    {
        private const string Dll = "user32.dll";

        [DllImport(Dll, EntryPoint = "GetDisplayConfigBufferSizes")]
        private static extern int DoGetDisplayConfigBufferSizes(QUERY_DEVICE_CONFIG_FLAGS flags, out uint numPathArrayElements, out uint numModeInfoArrayElements);

        [DllImport(Dll, EntryPoint = "QueryDisplayConfig")]
        private static extern int DoQueryDisplayConfig(QUERY_DEVICE_CONFIG_FLAGS flags, ref uint numPathArrayElements, [Out] DISPLAYCONFIG_PATH_INFO[] pathArray,
            ref uint numModeInfoArrayElements, [Out] DISPLAYCONFIG_MODE_INFO[] modeInfoArray, IntPtr currentTopologyId);

        [DllImport(Dll, EntryPoint = "DisplayConfigGetDeviceInfo")]
        private static extern int DoDisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_SOURCE_DEVICE_NAME sourceName);

        [DllImport(Dll, EntryPoint = "DisplayConfigGetDeviceInfo")]
        private static extern int DoDisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_TARGET_DEVICE_NAME targetName);

        /// <inheritdoc />
        public override int GetDisplayConfigBufferSizes(QUERY_DEVICE_CONFIG_FLAGS flags, out uint numPathArrayElements, out uint numModeInfoArrayElements) =>
            DoGetDisplayConfigBufferSizes(flags, out numPathArrayElements, out numModeInfoArrayElements);

        /// <inheritdoc />
        public override int QueryDisplayConfig(QUERY_DEVICE_CONFIG_FLAGS flags, ref uint numPathArrayElements, DISPLAYCONFIG_PATH_INFO[] pathArray,
            ref uint numModeInfoArrayElements, DISPLAYCONFIG_MODE_INFO[] modeInfoArray, IntPtr currentTopologyId) =>
            DoQueryDisplayConfig(flags, ref numPathArrayElements, pathArray, ref numModeInfoArrayElements, modeInfoArray, currentTopologyId);

        /// <inheritdoc />
        public override int DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_SOURCE_DEVICE_NAME sourceName) => DoDisplayConfigGetDeviceInfo(ref sourceName);

        /// <inheritdoc />
        public override int DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_TARGET_DEVICE_NAME targetName) => DoDisplayConfigGetDeviceInfo(ref targetName);
    }
}
