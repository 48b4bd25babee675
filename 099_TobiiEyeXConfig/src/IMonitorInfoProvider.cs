using System.Collections.Generic;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Config
{
    /// <summary>
    /// Provides information about usable monitors in the system
    /// </summary>
    public interface IMonitorInfoProvider
    {
        /// <summary>
        /// Signifies that the display settings has been changed
        /// </summary>
        event System.EventHandler DisplaySettingsChanged;

        /// <summary>
        /// Gets an enumerable of all the available display devices in the system.
        /// </summary>
        IEnumerable<string> GetAvailableDisplayDevices();

        /// <summary>
        /// Gets an array of all the available monitors of the supplied display device
        /// </summary>
        IEnumerable<PhysicalMonitorInstanceId> GetAvailableMonitors(string displayDevice);

        /// <summary>
        /// Gets the screen bounds for the monitor where the eye tracker (identified by the supplied uri) is attached to.
        /// </summary>
        /// <param name="uri">The URI.</param>
        Rectangle GetScreenBoundsPixels(System.Uri uri);

        /// <summary>
        /// Gets the screen bounds for the monitor with the corresponding monitor instance id.
        /// </summary>
        /// <param name="monitorId">Monitor instance id.</param>
        Rectangle GetScreenBoundsPixels(PhysicalMonitorInstanceId monitorId);

        /// <summary>
        /// Gets the hinted monitor size of the monitor from the information stored in the monitor's EDID.
        /// </summary>
        /// <param name="monitorInstanceId">The instance id of the monitor for which to get information.</param>
        /// <returns>The size in inches of the monitor's EDID hint.</returns>
        Size GetMonitorSizeHint(PhysicalMonitorInstanceId monitorInstanceId);

        /// <summary>
        /// Determines whether the monitor has one of the standard aspect ratios.
        /// </summary>
        /// <returns>True if the aspect ratio is proper, otherwise false.</returns>
        bool TrackedMonitorHasNativeAspectRatio();

        /// <summary>
        /// Determines if the monitor has one of the standard aspect ratios.
        /// </summary>
        /// <param name="monitorId">The monitor to examine</param>
        /// <returns>True if the aspect ratio is proper, otherwise false.</returns>
        bool MonitorHasNativeAspectRatio(PhysicalMonitorInstanceId monitorId);

        /// <summary>
        /// Gets a value indicating whether the specified monitor is removable.
        /// </summary>
        /// <param name="monitorInstanceId">The monitor instance id.</param>
        /// <returns>True if the monitor is removable</returns>
        bool MonitorIsRemovable(PhysicalMonitorInstanceId monitorInstanceId);

        /// <summary>
        /// Gets physical monitor instance id of the monitor that contains the
        /// eye tracker specified by the input argument uri.
        /// </summary>
        /// <param name="uri">Eye tracker URI.</param>
        /// <returns>Monitor instance id.</returns>
        PhysicalMonitorInstanceId GetMonitorThatContainsTracker(System.Uri uri);

        /// <summary>
        /// Determines whether the specified monitor is configured in so called "duplicate mode" in Windows,
        /// i.e. mirrored mode.
        /// <param name="monitorId">The monitor instance id to check</param>
        /// </summary>
        /// <returns>True if the monitor is duplicated, otherwise false.</returns>
        bool DisplayDeviceIsDuplicated(PhysicalMonitorInstanceId monitorId);

        /// <summary>
        /// Get the currently configured video mode for the specified monitor instance id.
        /// </summary>
        /// <param name="monitorInstanceId">Monitor instance id for which to get information.</param>
        /// <returns>The resolution of the video mode.</returns>
        Size GetMonitorNativeResolution(string monitorInstanceId);

        /// <summary>
        /// Try to set video mode of supplied monitor with a matching aspect ratio within a specified epsilon.
        /// </summary>
        /// <param name="monitorInstanceId">The monitor instance id on which to set the video mode.</param>
        /// <param name="aspectRatio">The aspect ratio to match.</param>
        /// <param name="epsilon">The tolerance of any difference in aspect ratio.</param>
        /// <param name="videoModeResolution">The video mode resolution if there was a match, else an empty rectangle.</param>
        /// <returns>True if a matching video mode was found, otherwise false.</returns>
        bool FindVideoModeMatchingAspectRatio(string monitorInstanceId, double aspectRatio, double epsilon, out Size videoModeResolution);
    }
}
