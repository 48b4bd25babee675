using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    /// Utility class for display configurations
    /// </summary>
    public interface IDisplayUtils
    {
        /// <summary>
        /// Given the display driver index, get the device name, e.g. \\.\DISPLAY2
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns>Device name</returns>
        string GetDisplayDeviceName(int index);

        /// <summary>
        /// Given directory device instance id, get directory device name, e.g. \\.\DISPLAY2
        /// </summary>
        /// <param name="monitorDeviceInstanceId">Device hardware id</param>
        /// <returns>Device name</returns>
        string GetDisplayDeviceName(string monitorDeviceInstanceId);

        /// <summary>
        /// Given directory device name and index, enumeratesDirectory display monitors, e.g. \\.\DISPLAY2
        /// </summary>
        /// <param name="displayDeviceName">Device name</param>
        /// <param name="index">Index</param>
        /// <returns>Device name</returns>
        string GetMonitorDeviceName(string displayDeviceName, int index);

        /// <summary>
        /// Given hardware monitor device name, retrieve the device instance id, which is returned on the format
        ///  MONITOR\TOBII0102\{4d36e96e-e325-11ce-bfc1-08002be10318}\0002
        /// </summary>
        string GetMonitorDeviceInstanceId(string monitorDeviceName);

        /// <summary>
        /// Given monitor id, retrieves monitor physical size in millimeters, using EDID data
        /// </summary>
        /// <param name="monitorDeviceInstanceId">Device id</param>
        Size GetMonitorPhysicalSize(string monitorDeviceInstanceId);

        /// <summary>
        /// Given monitor id, retrieves monitor native resolution, using EDID data
        /// </summary>
        /// <param name="monitorDeviceInstanceId">Device id</param>
        Size GetMonitorNativeResolution(string monitorDeviceInstanceId);

        /// <summary>
        /// Given monitor id, retrieve bounding box on screen, as last known from the operating system
        /// </summary>
        /// <param name="monitorDeviceInstanceId">Monidor instance id</param>
        Rectangle GetScreenBoundsPixels(string monitorDeviceInstanceId);

        /// <summary>
        /// Given monitor id, determine if the monitor instance can be removed or not, e.g. is the monitor an internal display on a laptop?
        /// </summary>
        bool IsMonitorDeviceRemovable(string monitorDeviceInstanceId);

        /// <summary>
        /// Given monitor id, determine the rotation setting for this monitor
        /// </summary>
        MonitorRotation GetMonitorRotation(string monitorInstanceId);
    }
}
