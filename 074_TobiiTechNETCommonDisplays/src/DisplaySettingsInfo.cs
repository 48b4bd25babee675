/*
 * Queries the Windows display configuration to answer questions about attached monitors: how many
 * active paths exist, whether outputs are cloned, which monitors are active, which of those also
 * report brightness through WMI, how a given monitor is rotated and what its native resolution is.
 * Most queries follow one pattern: GetDisplayConfigBufferSizes sizes the path and mode arrays,
 * QueryDisplayConfig fills them, and each target is then turned into a device path by
 * DisplayConfigGetDeviceInfo and reduced to an instance-name string by MonitorPathToInstanceName.
 * Those instance names are what the brightness filter and the rotation lookup compare against. The
 * nested structs and enums mirror the native layouts these User32 calls read and write, so their
 * field order and sizes must match. The class keeps no fields besides a constant, so every call
 * queries the system afresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    ///     Hard coded the Display Device Settings, see https://msdn.microsoft.com/en-us/library/windows/desktop/dd183565(v=vs.85).aspx
    ///     also https://msdn.microsoft.com/en-us/library/windows/desktop/dd183569(v=vs.85).aspx
    /// </summary>
    public class DisplaySettingsInfo
    {
        #region DLL Imports

        /// <summary>
        /// Adapter identifier split into a low and high half; it is copied from a path or mode
        /// entry into a device-info header to tell the native call which adapter a target id
        /// belongs to.
        /// </summary>
        public struct LUID
        {
            public uint LowPart;
            public int HighPart;
        }

        /// <summary>
        /// Chooses which request DisplayConfigGetDeviceInfo serves; the header's type must agree
        /// with the struct passed, and this class only ever sends GET_TARGET_NAME with
        /// DISPLAYCONFIG_TARGET_DEVICE_NAME.
        /// </summary>
        public enum DISPLAYCONFIG_DEVICE_INFO_TYPE : uint
        {
            DISPLAYCONFIG_DEVICE_INFO_GET_SOURCE_NAME = 1,
            DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME = 2,
            DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_PREFERRED_MODE = 3,
            DISPLAYCONFIG_DEVICE_INFO_GET_ADAPTER_NAME = 4,
            DISPLAYCONFIG_DEVICE_INFO_SET_TARGET_PERSISTENCE = 5,
            DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_BASE_TYPE = 6,
            DISPLAYCONFIG_DEVICE_INFO_FORCE_UINT32 = 0xFFFFFFFF
        }

        /// <summary>
        /// Every query in this class passes QDC_ONLY_ACTIVE_PATHS, so counts and arrays describe
        /// only currently active outputs.
        /// </summary>
        public enum QUERY_DEVICE_CONFIG_FLAGS : uint
        {
            QDC_ALL_PATHS = 0x00000001,
            QDC_ONLY_ACTIVE_PATHS = 0x00000002,
            QDC_DATABASE_CURRENT = 0x00000004
        }
        public struct DISPLAYCONFIG_2DREGION
        {
            public uint cx;
            public uint cy;
        }

        /// <summary>
        /// Tells which member of DISPLAYCONFIG_MODE_INFO_UNION holds valid data for a mode entry;
        /// GetActiveMonitorsPaths keeps only TARGET entries.
        /// </summary>
        public enum DISPLAYCONFIG_MODE_INFO_TYPE : uint
        {
            DISPLAYCONFIG_MODE_INFO_TYPE_SOURCE = 1,
            DISPLAYCONFIG_MODE_INFO_TYPE_TARGET = 2,
            DISPLAYCONFIG_MODE_INFO_TYPE_FORCE_UINT32 = 0xFFFFFFFF
        }
        public enum DISPLAYCONFIG_PIXELFORMAT : uint
        {
            DISPLAYCONFIG_PIXELFORMAT_8BPP = 1,
            DISPLAYCONFIG_PIXELFORMAT_16BPP = 2,
            DISPLAYCONFIG_PIXELFORMAT_24BPP = 3,
            DISPLAYCONFIG_PIXELFORMAT_32BPP = 4,
            DISPLAYCONFIG_PIXELFORMAT_NONGDI = 5,
            DISPLAYCONFIG_PIXELFORMAT_FORCE_UINT32 = 0xffffffff
        }

        public enum DISPLAYCONFIG_ROTATION : uint
        {
            DISPLAYCONFIG_ROTATION_IDENTITY = 1,
            DISPLAYCONFIG_ROTATION_ROTATE90 = 2,
            DISPLAYCONFIG_ROTATION_ROTATE180 = 3,
            DISPLAYCONFIG_ROTATION_ROTATE270 = 4,
            DISPLAYCONFIG_ROTATION_FORCE_UINT32 = 0xFFFFFFFF
        }

        public enum DISPLAYCONFIG_SCALING : uint
        {
            DISPLAYCONFIG_SCALING_IDENTITY = 1,
            DISPLAYCONFIG_SCALING_CENTERED = 2,
            DISPLAYCONFIG_SCALING_STRETCHED = 3,
            DISPLAYCONFIG_SCALING_ASPECTRATIOCENTEREDMAX = 4,
            DISPLAYCONFIG_SCALING_CUSTOM = 5,
            DISPLAYCONFIG_SCALING_PREFERRED = 128,
            DISPLAYCONFIG_SCALING_FORCE_UINT32 = 0xFFFFFFFF
        }

        public enum DISPLAYCONFIG_SCANLINE_ORDERING : uint
        {
            DISPLAYCONFIG_SCANLINE_ORDERING_UNSPECIFIED = 0,
            DISPLAYCONFIG_SCANLINE_ORDERING_PROGRESSIVE = 1,
            DISPLAYCONFIG_SCANLINE_ORDERING_INTERLACED = 2,
            /// <summary>
            /// Shares the value 2 with DISPLAYCONFIG_SCANLINE_ORDERING_INTERLACED, so the two names
            /// are interchangeable when compared.
            /// </summary>
            DISPLAYCONFIG_SCANLINE_ORDERING_INTERLACED_UPPERFIELDFIRST = DISPLAYCONFIG_SCANLINE_ORDERING_INTERLACED,
            DISPLAYCONFIG_SCANLINE_ORDERING_INTERLACED_LOWERFIELDFIRST = 3,
            DISPLAYCONFIG_SCANLINE_ORDERING_FORCE_UINT32 = 0xFFFFFFFF
        }
        /// <summary>
        /// Common prefix of every device-info request; size must be the byte size of the whole
        /// enclosing struct, and adapterId plus id select the target being asked about.
        /// </summary>
        public struct DISPLAYCONFIG_DEVICE_INFO_HEADER
        {
            public DISPLAYCONFIG_DEVICE_INFO_TYPE type;
            public uint size;
            public LUID adapterId;
            public uint id;
        }
        /// <summary>
        /// Request and reply for a target name; CharSet.Unicode makes the two string fields marshal
        /// as inline UTF-16 buffers, matching the wide-character native layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DISPLAYCONFIG_TARGET_DEVICE_NAME
        {
            public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
            public DISPLAYCONFIG_TARGET_DEVICE_NAME_FLAGS flags;
            public DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY outputTechnology;
            public ushort edidManufactureId;
            public ushort edidProductCodeId;
            public uint connectorInstance;
            /// <summary>
            /// Fixed buffer of 64 characters held inside the struct, not a pointer, so
            /// Marshal.SizeOf counts its full width.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string monitorFriendlyDeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string monitorDevicePath;
        }
        /// <summary>
        /// Wraps the native flag word in a struct so the field keeps its four-byte slot in the
        /// layout.
        /// </summary>
        public struct DISPLAYCONFIG_TARGET_DEVICE_NAME_FLAGS
        {
            public UInt32 value;
        }

        public enum DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY : uint
        {
            /// <summary>
            /// OTHER and FORCE_UINT32 carry the same value 0xffffffff, so converting that value to
            /// a name may yield either.
            /// </summary>
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_OTHER = 0xffffffff,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_HD15 = 0,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_SVIDEO = 1,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_COMPOSITE_VIDEO = 2,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_COMPONENT_VIDEO = 3,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_DVI = 4,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_HDMI = 5,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_LVDS = 6,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_D_JPN = 8,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_SDI = 9,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_DISPLAYPORT_EXTERNAL = 10,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_DISPLAYPORT_EMBEDDED = 11,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_UDI_EXTERNAL = 12,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_UDI_EMBEDDED = 13,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_SDTVDONGLE = 14,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_MIRACAST = 15,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_INTERNAL = 0x80000000,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_FORCE_UINT32 = 0xffffffff
        }
        public struct DISPLAYCONFIG_RATIONAL
        {
            public uint Numerator;
            public uint Denominator;
        }
        /// <summary>
        /// The fields are private, so position is carried only to keep DISPLAYCONFIG_SOURCE_MODE
        /// the right size and is not readable from outside.
        /// </summary>
        public struct POINTL
        {
            private int x;
            private int y;
        }
        public struct DISPLAYCONFIG_SOURCE_MODE
        {
            public UInt32 width;
            public UInt32 height;
            public DISPLAYCONFIG_PIXELFORMAT pixelFormat;
            public POINTL position;
        }
        public struct DISPLAYCONFIG_VIDEO_SIGNAL_INFO
        {
            public ulong pixelRate;                           //< typedef UINT64
            //
            // NOTE: Due to differences between VidPN and Monitor Descriptor definition
            // it is not always possible to retrieve the exact frequency used, in such case
            // driver will provide the best approximation.
            // If ActiveSize.cx or ActiveSize.cy are equal to zero then this value can not be
            // trusted and it is recommended to use VidPn APIs.
            //
            public DISPLAYCONFIG_RATIONAL hSyncFreq;
            public DISPLAYCONFIG_RATIONAL vSyncFreq;
            //
            // NOTE: Due to differences between VidPN and Monitor Descriptor definition
            // it is not always possible to retrieve the exact values used, in such case
            // driver will provide the best approximation.
            // If ActiveSize.cx or ActiveSize.cy are equal to zero then this value can not be
            // trusted and it is recommended to use VidPn APIs.
            //
            public DISPLAYCONFIG_2DREGION activeSize;
            public DISPLAYCONFIG_2DREGION totalSize;
            //
            // NOTE: This field is deprecated and NOT the prefer way to
            // interpret information specified by DISPLAYCONFIG_TARGET_MODE structure.
            // driver will still set this field to 255 (D3DKMDT_VSS_OTHER) for compatibility reasons
            // for any timing that are not CEA-861, VESA or (in future) SMPTE. For any timing that matches one of these standards
            // consumers are recommended to use  [videoStandard.
            //
            public uint videoStandard;                        //< D3DKMDT_VIDEO_SIGNAL_STANDARD
            public DISPLAYCONFIG_SCANLINE_ORDERING scanLineOrdering;   //< D3DDDI_VIDEO_SIGNAL_SCANLINE_ORDERING
        }

        public struct DISPLAYCONFIG_TARGET_MODE
        {
            public DISPLAYCONFIG_VIDEO_SIGNAL_INFO targetVideoSignalInfo;
        }

        /// <summary>
        /// Explicit layout puts both mode shapes at offset 0; which one is meaningful depends on
        /// the enclosing entry's infoType.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct DISPLAYCONFIG_MODE_INFO_UNION
        {
            [FieldOffset(0)]
            public DISPLAYCONFIG_TARGET_MODE targetMode;

            [FieldOffset(0)]
            public DISPLAYCONFIG_SOURCE_MODE sourceMode;
        }

        /// <summary>
        /// One entry of the mode array; id and adapterId identify the source or target it
        /// describes, and for TARGET entries they are what GetMonitorDevicePath needs.
        /// </summary>
        public struct DISPLAYCONFIG_MODE_INFO
        {
            public DISPLAYCONFIG_MODE_INFO_TYPE infoType;
            public uint id;
            public LUID adapterId;
            public DISPLAYCONFIG_MODE_INFO_UNION modeInfo;
        }

        public struct DISPLAYCONFIG_PATH_SOURCE_INFO
        {
            public LUID adapterId;
            public uint id;

            /// <summary>
            /// Index into the mode array filled by the same QueryDisplayConfig call.
            /// </summary>
            public uint modeInfoIdx;

            public uint statusFlags;
        }
        public struct DISPLAYCONFIG_PATH_TARGET_INFO
        {
            public LUID adapterId;
            public uint id;
            public uint modeInfoIdx;
            public DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY outputTechnology;
            public DISPLAYCONFIG_ROTATION rotation;
            public DISPLAYCONFIG_SCALING scaling;
            public DISPLAYCONFIG_RATIONAL refreshRate;
            public DISPLAYCONFIG_SCANLINE_ORDERING scanLineOrdering;
            /// <summary>
            /// A bool in a struct marshals by default as a four-byte Win32 BOOL, which keeps the
            /// following statusFlags at its native offset.
            /// </summary>
            public bool targetAvailable;
            public uint statusFlags;
        }

        public struct DISPLAYCONFIG_PATH_INFO
        {
            public DISPLAYCONFIG_PATH_SOURCE_INFO sourceInfo;
            public DISPLAYCONFIG_PATH_TARGET_INFO targetInfo;
            public uint flags;
        }

        #region DLL IMPORTS

        /// <summary>
        /// The header's type decides what is returned; this overload accepts only the target-name
        /// struct, which is filled in place on success.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern Int32 DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_TARGET_DEVICE_NAME deviceName);

        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/dd162611(v=vs.85).aspx
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="numPathArrayElements"></param>
        /// <param name="numModeInfoArrayElements"></param>
        /// <returns></returns>
        [DllImport("User32.dll")]
        public static extern Int32 GetDisplayConfigBufferSizes(QUERY_DEVICE_CONFIG_FLAGS flags, out UInt32 numPathArrayElements, out UInt32 numModeInfoArrayElements);

        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/dd162001(v=vs.85).aspx
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="numPathArrayElements"></param>
        /// <param name="pathInfoArray"></param>
        /// <param name="numModeInfoArrayElements"></param>
        /// <param name="modeInfoArray"></param>
        /// <param name="currentTopologyId"></param>
        /// <returns></returns>
        [DllImport("User32.dll")]
        public static extern Int32 QueryDisplayConfig(QUERY_DEVICE_CONFIG_FLAGS flags, ref UInt32 numPathArrayElements,
            [Out] DISPLAYCONFIG_PATH_INFO[] pathInfoArray,
            ref UInt32 numModeInfoArrayElements,
            [Out] DISPLAYCONFIG_MODE_INFO[] modeInfoArray,
            IntPtr currentTopologyId);

        #endregion

        #endregion

        /// <summary>
        /// Win32 success code; every native result in this class is compared against it, and it is
        /// the default ErrorCode of DisplaySettingsInfoException.
        /// </summary>
        public const int NoError = 0;

        /// <summary>
        /// True when the active path count exceeds the number of screens Windows Forms reports,
        /// e.g. two active paths but one screen when a display is cloned; if the size query fails
        /// the comparison is skipped and false is returned.
        /// </summary>
        public static bool IsDisplayDuplicated()
        {
            uint pathCount;
            uint modeCount;
            return GetDisplayConfigBufferSizes(QUERY_DEVICE_CONFIG_FLAGS.QDC_ONLY_ACTIVE_PATHS, 
                                               out pathCount,
                                               out modeCount) == NoError && 
                    System.Windows.Forms.Screen.AllScreens.Count() < pathCount;
        }

        /// <summary>
        /// Uses the active path count as the monitor count and returns 0 when the size query fails,
        /// so 0 can mean either no paths or an error.
        /// </summary>
        public static int NumberOfPhysicalMonitors()
        {
            uint pathCount;
            uint modeCount;
            // Can not detect if i.e. projector is connected. pathCount less then normal.
            return GetDisplayConfigBufferSizes(QUERY_DEVICE_CONFIG_FLAGS.QDC_ONLY_ACTIVE_PATHS,
                                               out pathCount,
                                               out modeCount) == NoError ?
                (int)pathCount : 0;
        }

        /// <summary>
        /// GetActiveMonitorsPaths is an iterator whose body only runs during enumeration, so ToList
        /// is what makes its native calls happen inside this try; any failure is logged and an
        /// empty list returned.
        /// </summary>
        public static List<string> GetActiveMonitors()
        {
            try
            {
                return GetActiveMonitorsPaths()?.ToList() ?? new List<string>();
            }
            catch (Exception e)
            {
                new object().LogError("Failed to get active monitors", e);
            }
            return new List<string>();
        }

        /// <summary>
        /// Returns WMI brightness instance names whose upper-cased text contains the upper-cased
        /// instance name of some active monitor, since the WMI name is the monitor instance name
        /// with extra text appended; the logging loops only trace both lists.
        /// </summary>
        public static IEnumerable<string> GetMonitorsThatSupportsWmiBrightness()
        {
            try
            {
                // ToList runs the iterator once here so the same snapshot is used by every
                // comparison in the filter below.
                var activeMonitors = GetActiveMonitorsPaths().ToList();
                if (activeMonitors.Count == 0)
                {
                    new object().LogDebug("GetMonitorsThatSupportsWmiBrightness: No active monitors detected");
                    return new List<string>();
                }
                foreach (var path in activeMonitors)
                {
                    new object().LogDebug("GetMonitorsThatSupportsWmiBrightness: Active monitor paths " + path);
                }
                var supportsWMI = ListMonitorsWithBrightnessSupport();
                if (supportsWMI.Count == 0)
                {
                    new object().LogDebug("GetMonitorsThatSupportsWmiBrightness: No monitors detected with brightness support");
                    return new List<string>();
                }
                foreach (var path in supportsWMI)
                {
                    new object().LogDebug("GetMonitorsThatSupportsWmiBrightness: Monitors with brightness support " + path);
                }
                // The Where is deferred: the matching runs when the caller enumerates the result,
                // after this method and its try have returned.
                return supportsWMI.Where(item => activeMonitors.Any(it => item.ToUpper().Contains(it.ToUpper())));
            }
            catch (Exception e)
            {
                new object().LogError("Failed to check display brightness support", e);
                return new List<string>();
            }
        }

        /// <summary>
        /// Lazy iterator: nothing is queried until enumeration starts, and a failing native call
        /// logs and ends the sequence with no items rather than throwing.
        /// </summary>
        public static IEnumerable<string> GetActiveMonitorsPaths()
        {
            uint pathCount;
            uint modeCount;
            var result = GetDisplayConfigBufferSizes(QUERY_DEVICE_CONFIG_FLAGS.QDC_ONLY_ACTIVE_PATHS,
                                                     out pathCount,
                                                     out modeCount);
            if (result != NoError)
            {
                new object().LogError($"Failed to get display config info with an error: {result}");
                yield break;
            }

            // Arrays are sized from the counts just returned; if the configuration changes between
            // the two calls QueryDisplayConfig can report a non-zero result, which is handled
            // below.
            var displayPaths = new DISPLAYCONFIG_PATH_INFO[pathCount];
            var displayModes = new DISPLAYCONFIG_MODE_INFO[modeCount];

            // IntPtr.Zero is passed for the topology id because it is only filled when querying
            // QDC_DATABASE_CURRENT; on success pathCount and modeCount are updated to the number
            // of entries written.
            result = QueryDisplayConfig(QUERY_DEVICE_CONFIG_FLAGS.QDC_ONLY_ACTIVE_PATHS,
                                        ref pathCount,
                                        displayPaths,
                                        ref modeCount,
                                        displayModes,
                                        IntPtr.Zero);
            if (result != NoError)
            {
                new object().LogError($"Failed to get display config info with an error: {result}");
                yield break;
            }

            // Loops over the updated modeCount so only entries actually written are read.
            for (var i = 0; i < modeCount; i++)
            {
                if (displayModes[i].infoType == DISPLAYCONFIG_MODE_INFO_TYPE.DISPLAYCONFIG_MODE_INFO_TYPE_TARGET)
                {
                    // Yields one instance name per target mode; a failing name lookup yields an
                    // empty string instead of skipping the entry.
                    yield return GetMonitorDevicePath(displayModes[i].adapterId, displayModes[i].id);
                }
            }
        }

        /// <summary>
        /// Reads the InstanceName of every WmiMonitorBrightness object in root\WMI; each object
        /// corresponds to a monitor whose brightness WMI exposes.
        /// </summary>
        public static List<string> ListMonitorsWithBrightnessSupport()
        {
            var scope = new ManagementScope("root\\WMI");
            var query = new SelectQuery("SELECT * FROM WmiMonitorBrightness");
            var brightnessMonitors = new List<string>();
            try
            {
                using (var searcher = new ManagementObjectSearcher(scope, query))
                {
                    using (ManagementObjectCollection fooCollection = searcher.Get())
                    {
                        foreach (var brightnessDevice in fooCollection)
                        {
                            brightnessMonitors.Add(brightnessDevice.Properties["InstanceName"].Value.ToString());
                        }
                    }
                }
            }
            catch (ManagementException)
            {
                // A ManagementException during the query or enumeration returns whatever names
                // were collected before it, possibly none.
                return brightnessMonitors;
            }
            return brightnessMonitors;
        }

        private static string GetMonitorDevicePath(LUID adapterId, uint targetId)
        {
            // size is set to the full struct size so the native call knows how large the reply
            // buffer is, including both inline strings.
            var deviceName = new DISPLAYCONFIG_TARGET_DEVICE_NAME
            {
                header =
                {
                    size = (uint) Marshal.SizeOf(typeof (DISPLAYCONFIG_TARGET_DEVICE_NAME)),
                    adapterId = adapterId,
                    id = targetId,
                    type = DISPLAYCONFIG_DEVICE_INFO_TYPE.DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME
                }
            };

            // Fills monitorDevicePath in place through the ref argument.
            var result = DisplayConfigGetDeviceInfo(ref deviceName);
            if (result != NoError)
            {
                new object().LogError($"Failed to get display config info with an error: {result}");
                // An empty string stands for a failed lookup, so callers comparing names simply
                // find no match.
                return string.Empty;
            }

            return MonitorPathToInstanceName(deviceName.monitorDevicePath);
        }

        /// <summary>
        /// Turns a monitor device path into an instance name: strip the leading "\\?\", drop the
        /// last '#' and everything after it, then turn the remaining '#' into '\'. For
        /// "\\?\DISPLAY#ABC1234#5&amp;1a2b&amp;0&amp;UID256#{guid}" this gives
        /// "DISPLAY\ABC1234\5&amp;1a2b&amp;0&amp;UID256".
        /// </summary>
        internal static string MonitorPathToInstanceName(string monitorPath)
        {
            var noHash = monitorPath.Replace(@"\\?\", string.Empty);
            // If the path has no '#', LastIndexOf returns -1 and the Substring below throws
            // ArgumentOutOfRangeException.
            var lastIndexOf = noHash.LastIndexOf("#", StringComparison.Ordinal);
            return noHash.Substring(0, lastIndexOf).Replace('#', '\\');
        }

        /// <summary>
        /// Expects the instance-name form of a monitor path, as produced by
        /// MonitorPathToInstanceName, and compares it without regard to case.
        /// </summary>
        public static DISPLAYCONFIG_ROTATION GetMonitorRotation(string monitorPath)
        {
            uint pathCount, modeCount;
            var result = GetDisplayConfigBufferSizes(QUERY_DEVICE_CONFIG_FLAGS.QDC_ONLY_ACTIVE_PATHS, 
                                                     out pathCount, 
                                                     out modeCount);

            if (result != NoError)
            {
                new object().LogError($"Failed to get display config info with an error: {result}");
                // Native failures are reported as DisplaySettingsInfoException carrying the Win32
                // code, unlike the list methods, which log and return empty.
                throw new DisplaySettingsInfoException($"Failed to get display config info with an error: {result}", result);
            }

            result.LogDebug($"Display config buffers: {pathCount}, {modeCount}");

            var displayPaths = new DISPLAYCONFIG_PATH_INFO[pathCount];
            var displayModes = new DISPLAYCONFIG_MODE_INFO[modeCount];

            result = QueryDisplayConfig(QUERY_DEVICE_CONFIG_FLAGS.QDC_ONLY_ACTIVE_PATHS, 
                                        ref pathCount,
                                        displayPaths,
                                        ref modeCount,
                                        displayModes,
                                        IntPtr.Zero);

            if (result != NoError)
            {
                new object().LogError($"Failed to get display config info with an error: {result}");
                throw new DisplaySettingsInfoException($"Failed to get display config info with an error: {result}", result);
            }

            try
            {
                // Looks up the name of each path's target in order and stops at the first match,
                // so only as many native lookups are made as needed.
                var monitorIndex = Enumerable.Range(0, (int) pathCount)
                    .First(i =>
                        GetMonitorDevicePath(displayPaths[i].targetInfo.adapterId,
                            displayPaths[i].targetInfo.id).ToLowerInvariant() == monitorPath.ToLowerInvariant());
                // Rotation comes from the path's target info, not from the mode array.
                return displayPaths[monitorIndex].targetInfo.rotation;
            }
            catch (InvalidOperationException e)
            {
                result.LogWarning($"Monitor {monitorPath} is not found.",e);
                // First throws InvalidOperationException when no path matches; an unknown monitor
                // is then treated as unrotated.
                return DISPLAYCONFIG_ROTATION.DISPLAYCONFIG_ROTATION_IDENTITY;
            }
        }

        /// <summary>
        /// Null or empty ids are rejected with ArgumentException; the special impersonated id uses
        /// the pixel size of the first display with a normal monitor, any other id reads the native
        /// resolution from the monitor's EDID data.
        /// </summary>
        public static Size GetMonitorNativeResolution(string monitorInstanceId)
        {
            if (string.IsNullOrEmpty(monitorInstanceId))
            {
                throw new ArgumentException(nameof(monitorInstanceId) );
            }

            return IsImpersonatedMonitor(monitorInstanceId) ?
                       GetImpersonatedMonitorBounds(monitorInstanceId).Size :
                       new EdidDataInfoReader().ReadEdidDataInfo(monitorInstanceId).NativeResolution;
        }


        /// <summary>
        /// Matches only the exact, case-sensitive literal id.
        /// </summary>
        private static bool IsImpersonatedMonitor(string monitorInstanceId)
        {
            return (monitorInstanceId == "IMPERSONATED_MONITOR_ID");
        }

        /// <summary>
        /// Always uses display index 0, whatever id is passed.
        /// </summary>
        private static Rectangle GetImpersonatedMonitorBounds(string monitorInstanceId)
        {
            return GetDisplayBounds(GetDisplayDeviceName(0));
        }

        /// <summary>
        /// Returns the adapter device name of the index-th display adapter that passes
        /// DisplayHasNormalMonitors, counting from 0 and skipping adapters that fail it; returns an
        /// empty string when fewer such adapters exist.
        /// </summary>
        internal static string GetDisplayDeviceName(int index)
        {
            User32 user32 = new User32();
            var displayIndex = 0;
            // cb must hold the struct size before EnumDisplayDevices is called; the same struct is
            // reused for each device index.
            var display = new User32Facade.DisplayDevice
            {
                cb = Marshal.SizeOf(typeof(User32Facade.DisplayDevice))
            };
            // Passing null enumerates display adapters; the loop ends when EnumDisplayDevices
            // returns false for the first index past the last device.
            for (uint dev = 0; user32.EnumDisplayDevices(null, dev, ref display, 0); dev++)
            {
                if (DisplayHasNormalMonitors(display))
                {
                    if (index == displayIndex)
                    {
                        return display.DeviceName;
                    }
                    displayIndex++;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Enumerates the monitors attached to one adapter by passing the adapter's DeviceName,
        /// returning true at the first monitor whose state has both flags tested below and false if
        /// none does.
        /// </summary>
        private static bool DisplayHasNormalMonitors(User32Facade.DisplayDevice display)
        {
            var user32 = new User32();
            var monitor = new User32Facade.DisplayDevice
            {
                cb = Marshal.SizeOf(typeof(User32Facade.DisplayDevice))
            };
            for (uint dev = 0; user32.EnumDisplayDevices(display.DeviceName, dev, ref monitor, 0); dev++)
            {
                // Both flags must be present; a monitor that is active but lacks the second flag
                // does not count.
                if (monitor.DeviceStates.HasFlag(User32Facade.DisplayDeviceStates.DisplayDeviceActive) && monitor.DeviceStates.HasFlag(User32Facade.DisplayDeviceStates.DisplayDeviceModeSpruious))
                {
                    return true;
                }
                // Logged once per monitor that fails the test, so an adapter with several monitors
                // can log several times before a match.
                new object().LogInfo($"No active or normal monitor found for monitor device name {monitor.DeviceName} with StateFlags = {monitor.DeviceStates}");
            }
            return false;
        }

        /// <summary>
        /// Bounds come from MonitorEnumerator for the named display; an empty name from
        /// GetDisplayDeviceName is passed through unchanged.
        /// </summary>
        private static Rectangle GetDisplayBounds(string deviceName)
        {
            return new MonitorEnumerator(deviceName).GetDisplayBounds();
        }
    }
}
