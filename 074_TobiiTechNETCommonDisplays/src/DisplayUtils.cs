using System;
using System.Linq;
using System.Runtime.InteropServices;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    /// Display device names (\\.\DISPLAY1), monitor device names (\\.\DISPLAY1\Monitor0) and
    /// monitor device instance ids (DISPLAY\DELA0A5\5&amp;2f4b2b7b&amp;0&amp;UID4352) mapped onto
    /// each other, with what the system knows about each monitor.
    /// </summary>
    public class DisplayUtils : IDisplayUtils
    {
        /// <summary>
        /// Makes EnumDisplayDevices report a monitor's device path as its DeviceID.
        /// </summary>
        private const uint EddGetDeviceInterfaceName = 0x1;

        private readonly User32Facade _user32;
        private readonly CcdFacade _ccd;
        private readonly IEdidDataInfoReader _edidDataInfoReader;

        public DisplayUtils() : this(new User32(), new Ccd(), new EdidDataInfoReader())
        {
        }

        public DisplayUtils(User32Facade user32, CcdFacade ccd, IEdidDataInfoReader edidDataInfoReader)
        {
            _user32 = user32;
            _ccd = ccd;
            _edidDataInfoReader = edidDataInfoReader;
        }

        /// <summary>
        /// The index counts display devices that show an active monitor; empty past the last one.
        /// </summary>
        public string GetDisplayDeviceName(int index)
        {
            return DisplaySettingsInfo.GetDisplayDeviceName(index);
        }

        /// <summary>
        /// The display device that shows the monitor; empty when no active path does.
        /// </summary>
        public string GetDisplayDeviceName(string monitorDeviceInstanceId)
        {
            var pathsAndModes = PathsAndModes.GetActive(_ccd);
            var pathIndex = pathsAndModes.FindPathIndexFromMonitorInstanceId(monitorDeviceInstanceId);
            return pathIndex == null ? string.Empty : pathsAndModes.GetAdapterDeviceName(pathIndex.Index) ?? string.Empty;
        }

        public string GetMonitorDeviceName(string displayDeviceName, int index)
        {
            var monitor = NewDisplayDevice();
            return _user32.EnumDisplayDevices(displayDeviceName, (uint)index, ref monitor, 0) ? monitor.DeviceName : string.Empty;
        }

        public string GetMonitorDeviceInstanceId(string monitorDeviceName)
        {
            // The monitor device name is the display device name with \MonitorN appended.
            var separator = monitorDeviceName.LastIndexOf('\\');
            var displayDeviceName = monitorDeviceName.Substring(0, Math.Max(separator, 0));
            var monitor = NewDisplayDevice();
            for (uint dev = 0; _user32.EnumDisplayDevices(displayDeviceName, dev, ref monitor, EddGetDeviceInterfaceName); dev++)
            {
                if (monitor.DeviceName == monitorDeviceName && monitor.DeviceID.Contains("#"))
                {
                    return DisplaySettingsInfo.MonitorPathToInstanceName(monitor.DeviceID);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Approximate size in cm, from the EDID; empty when unknown.
        /// </summary>
        public Size GetMonitorPhysicalSize(string monitorDeviceInstanceId)
        {
            return _edidDataInfoReader.ReadEdidDataInfo(monitorDeviceInstanceId)?.MonitorSizeHint ?? Size.Empty;
        }

        public Size GetMonitorNativeResolution(string monitorDeviceInstanceId)
        {
            return DisplaySettingsInfo.GetMonitorNativeResolution(monitorDeviceInstanceId);
        }

        public Rectangle GetScreenBoundsPixels(string monitorDeviceInstanceId)
        {
            return new MonitorEnumerator(GetDisplayDeviceName(monitorDeviceInstanceId)).GetDisplayBounds();
        }

        public bool IsMonitorDeviceRemovable(string monitorDeviceInstanceId)
        {
            return new MonitorInfoReader(_edidDataInfoReader).GetMonitorInformation()?
                .FirstOrDefault(m => string.Equals(m.DeviceInstanceId, monitorDeviceInstanceId, StringComparison.OrdinalIgnoreCase))?
                .IsRemovable ?? false;
        }

        public MonitorRotation GetMonitorRotation(string monitorInstanceId)
        {
            return PathsAndModes.GetActive(_ccd).FindPathIndexFromMonitorInstanceId(monitorInstanceId)?.GetRotation() ?? MonitorRotation.Identity;
        }

        private static User32Facade.DisplayDevice NewDisplayDevice()
        {
            return new User32Facade.DisplayDevice { cb = Marshal.SizeOf(typeof(User32Facade.DisplayDevice)) };
        }
    }
}
