using System;
using System.Linq;
using System.Runtime.InteropServices;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    /// One QueryDisplayConfig snapshot of the display paths (a screen shown on a monitor) and their
    /// modes, with the names of each path's screen and monitor.
    /// </summary>
    public sealed class PathsAndModes
    {
        private readonly CcdFacade _ccd;

        private PathsAndModes(CcdFacade ccd, CcdFacade.DISPLAYCONFIG_PATH_INFO[] paths, CcdFacade.DISPLAYCONFIG_MODE_INFO[] modes)
        {
            _ccd = ccd;
            Paths = paths;
            Modes = modes;
        }

        public CcdFacade.DISPLAYCONFIG_PATH_INFO[] Paths { get; }

        public CcdFacade.DISPLAYCONFIG_MODE_INFO[] Modes { get; }

        /// <summary>
        /// The active paths; none when the configuration cannot be read, or changes between the
        /// size query and the read.
        /// </summary>
        public static PathsAndModes GetActive(CcdFacade ccd)
        {
            var count = PathModeCount.GetActive(ccd);
            var pathCount = (uint)count.PathCount;
            var modeCount = (uint)count.ModeCount;
            var paths = new CcdFacade.DISPLAYCONFIG_PATH_INFO[pathCount];
            var modes = new CcdFacade.DISPLAYCONFIG_MODE_INFO[modeCount];
            var result = ccd.QueryDisplayConfig(CcdFacade.QUERY_DEVICE_CONFIG_FLAGS.QDC_ONLY_ACTIVE_PATHS,
                ref pathCount, paths, ref modeCount, modes, IntPtr.Zero);
            if (result != DisplaySettingsInfo.NoError)
            {
                return new PathsAndModes(ccd, new CcdFacade.DISPLAYCONFIG_PATH_INFO[0], new CcdFacade.DISPLAYCONFIG_MODE_INFO[0]);
            }

            // The counts now hold the number of entries filled.
            return new PathsAndModes(ccd, paths.Take((int)pathCount).ToArray(), modes.Take((int)modeCount).ToArray());
        }

        /// <summary>
        /// Device instance id of the path's monitor, as DISPLAY\DELA0A5\5&amp;2f4b2b7b&amp;0&amp;UID4352;
        /// null when it cannot be read.
        /// </summary>
        public string GetMonitorDeviceInstanceId(int pathIndex)
        {
            var target = Paths[pathIndex].targetInfo;
            var targetName = new CcdFacade.DISPLAYCONFIG_TARGET_DEVICE_NAME
            {
                header =
                {
                    type = CcdFacade.DISPLAYCONFIG_DEVICE_INFO_TYPE.DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME,
                    size = (uint)Marshal.SizeOf(typeof(CcdFacade.DISPLAYCONFIG_TARGET_DEVICE_NAME)),
                    adapterId = target.adapterId,
                    id = target.id
                }
            };
            if (_ccd.DisplayConfigGetDeviceInfo(ref targetName) != DisplaySettingsInfo.NoError || string.IsNullOrEmpty(targetName.monitorDevicePath))
            {
                return null;
            }

            return DisplaySettingsInfo.MonitorPathToInstanceName(targetName.monitorDevicePath);
        }

        /// <summary>
        /// GDI name of the path's screen, as \\.\DISPLAY1; null when it cannot be read.
        /// </summary>
        public string GetAdapterDeviceName(int pathIndex)
        {
            var source = Paths[pathIndex].sourceInfo;
            var sourceName = new CcdFacade.DISPLAYCONFIG_SOURCE_DEVICE_NAME
            {
                header =
                {
                    type = CcdFacade.DISPLAYCONFIG_DEVICE_INFO_TYPE.DISPLAYCONFIG_DEVICE_INFO_GET_SOURCE_NAME,
                    size = (uint)Marshal.SizeOf(typeof(CcdFacade.DISPLAYCONFIG_SOURCE_DEVICE_NAME)),
                    adapterId = source.adapterId,
                    id = source.id
                }
            };
            return _ccd.DisplayConfigGetDeviceInfo(ref sourceName) == DisplaySettingsInfo.NoError ? sourceName.viewGdiDeviceName : null;
        }

        /// <summary>
        /// The path that shows the monitor, compared without case; null when no active path does.
        /// </summary>
        public PathIndex FindPathIndexFromMonitorInstanceId(string monitorInstanceId)
        {
            for (var pathIndex = 0; pathIndex < Paths.Length; pathIndex++)
            {
                if (string.Equals(GetMonitorDeviceInstanceId(pathIndex), monitorInstanceId, StringComparison.OrdinalIgnoreCase))
                {
                    return new PathIndex(this, pathIndex);
                }
            }

            return null;
        }

        /// <summary>
        /// A path of this snapshot.
        /// </summary>
        public sealed class PathIndex
        {
            private readonly PathsAndModes _pathsAndModes;

            internal PathIndex(PathsAndModes pathsAndModes, int index)
            {
                _pathsAndModes = pathsAndModes;
                Index = index;
            }

            public int Index { get; }

            public MonitorRotation GetRotation()
            {
                // Both enumerations number the rotations 1 (identity) to 4 (270 degrees).
                return (MonitorRotation)_pathsAndModes.Paths[Index].targetInfo.rotation;
            }
        }
    }
}
