/*
 * Declares P/Invoke bindings into a native configuration library that records which monitor
 * belongs to a tracker and reports monitor names, ids, bounds and physical size. The small
 * wrappers allocate a StringBuilder buffer, let the native call fill it, and return the status
 * alongside the resulting string. The plugin calls GetMonitorBy and then
 * tet_config_get_monitor_physical_size to answer display-info requests.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using DWORD = System.Int32;

namespace Tobii.StreamEngine.Plugin
{
    public static class TetConfig
    {
        private const String TetConfigDll = "TetConfig.dll";

        /// <summary>
        /// Strings are marshalled as ANSI. With BestFitMapping off and ThrowOnUnmappableChar on, a
        /// character with no ANSI equivalent throws instead of being swapped for a lookalike. This
        /// binding is private and is reached only through GetMonitorBy.
        /// </summary>
        [DllImport(TetConfigDll, EntryPoint = "tet_config_get_stored_monitor", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private static extern TetConfigStatus tet_config_get_stored_monitor(String eyeTrackerUrl, [In, Out] StringBuilder monitorDeviceId, uint capacity);

        [DllImport(TetConfigDll, EntryPoint = "tet_config_get_screen_bounds_pixels", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern TetConfigStatus tet_config_get_screen_bounds_pixels(string monitorDeviceInstanceId, out int left, out int top, out int right, out int bottom);

        [DllImport(TetConfigDll, EntryPoint = "tet_config_get_display_device_name", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern TetConfigStatus tet_config_get_display_device_name(UInt32 monitorId, [In, Out] StringBuilder deviceId);

        [DllImport(TetConfigDll, EntryPoint = "tet_config_get_monitor_device_name", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern TetConfigStatus tet_config_get_monitor_device_name(String displayDeviceName, UInt32 index, [In,Out] StringBuilder monitorDeviceName);

        [DllImport(TetConfigDll, EntryPoint = "tet_config_get_monitor_device_instance_id", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        public static extern TetConfigStatus tet_config_get_monitor_device_instance_id(String monitorDeviceName, [In, Out] StringBuilder monitorDeviceInstanceID);

        /// <summary>
        /// Declared without the best-fit settings, so the default ANSI conversion rules apply to
        /// the id string; width and height come back as unsigned values.
        /// </summary>
        [DllImport(TetConfigDll, EntryPoint = "tet_config_get_monitor_physical_size", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern TetConfigStatus tet_config_get_monitor_physical_size(String monitorDeviceInstanceId,
            out UInt32 width, out UInt32 height);

        /// <summary>
        /// Passes a 255-character buffer with 255 as its stated capacity. The returned id should be
        /// ignored unless the status is Success, as GetDisplayInfo does.
        /// </summary>
        public static TetConfigStatus GetMonitorBy(String trackerUrl, out String monitorDeviceId)
        {
            var sb = new StringBuilder(255);            
            TetConfigStatus status = tet_config_get_stored_monitor(trackerUrl, sb, 255);
            monitorDeviceId = sb.ToString();
            return status;
        }

        /// <summary>
        /// Uses a 64-character buffer; the native call takes no capacity argument.
        /// </summary>
        public static TetConfigStatus GetDisplayDeviceName(uint monitorId, out string deviceId)
        {
            var sb = new StringBuilder(64);
            var status = tet_config_get_display_device_name(monitorId, sb);
            deviceId = sb.ToString();
            return status;
        }

        /// <summary>
        /// Allocates a 400-character buffer for the instance id; the native call takes no capacity
        /// argument.
        /// </summary>
        public static TetConfigStatus GetDeviceInstanceId(string monitorDeviceName, out string monitorDeviceInstanceID)
        {
            var sb = new StringBuilder(400);

            var result = tet_config_get_monitor_device_instance_id(monitorDeviceName, sb);
            monitorDeviceInstanceID = sb.ToString();
            return result;
        }

        /// <summary>
        /// Mirrors the Win32 DISPLAY_DEVICE layout, with its strings held inline as fixed-size
        /// character arrays of 32 or 128. By Win32 convention, cb must hold the structure's byte
        /// size before the structure is passed to the API.
        /// </summary>
        public struct DISPLAY_DEVICE
        {
            [MarshalAs(UnmanagedType.U4)]
            public DWORD cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            [MarshalAs(UnmanagedType.U4)]
            public DisplayDeviceStateFlags StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;
        }

        /// <summary>
        /// Bit flags that combine with OR; for example, 0x00000005 is AttachedToDesktop together
        /// with PrimaryDevice, and HasFlag tests a single bit.
        /// </summary>
        [Flags]
        public enum DisplayDeviceStateFlags : int
        {
            /// <summary>
            /// The device is part of the desktop.
            /// </summary>
            AttachedToDesktop = 0x00000001,
            MultiDriver = 0x00000002,
            /// <summary>
            /// The device is the primary display device.
            /// </summary>
            PrimaryDevice = 0x00000004,
            /// <summary>
            /// Represents a pseudo device used to mirror application drawing for remoting or other purposes.
            /// </summary>
            MirroringDriver = 0x00000008,
            /// <summary>
            /// The device is VGA compatible.
            /// </summary>
            VGACompatible = 0x00000010,
            /// <summary>
            /// The device is removable; it cannot be the primary display.
            /// </summary>
            Removable = 0x00000020, 
            /// <summary>
            /// The device has more display modes than its output devices support.
            /// </summary>
            ModesPruned = 0x08000000,
            Remote = 0x04000000,
            Disconnect = 0x02000000
        }

    }

    /// <summary>
    /// Only zero means success; GetDisplayInfo treats every other value as failure and only logs
    /// it. Values 4 to 9 have no named member.
    /// </summary>
    public enum TetConfigStatus
    {
        Success = 0,
        GeneralError = 1,
        ValueNotSet = 2,
        ErroneousInputArguments = 3,
        IncompleteEyeTrackerConfiguration = 10,
        InvalidMonitorMapping = 11,
        IncompleteUserProfile = 12,
        NoCalibration = 13
    };

}
