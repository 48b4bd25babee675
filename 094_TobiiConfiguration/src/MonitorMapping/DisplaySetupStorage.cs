/*
 * Builds an EyeTrackerToMonitorMapping for one tracker and one monitor on a thread-pool task. It
 * reads the mounting geometry and display area from the device held by the temporary accessor,
 * then decomposes them into a monitor size and an external offset. It uses the screen manager's
 * size hint for the matching monitor when one exists, and swaps width and height when the monitor
 * is rotated by 90 or 270 degrees. The URL argument is only copied into the result, because the
 * geometry comes from whichever device the accessor holds.
 */
using System.Linq;
using System.Threading.Tasks;
using Tobii.Configuration.Common.DisplayUtils;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayArea;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Configuration.MonitorMapping
{
    internal class DisplaySetupStorage : IDisplaySetupStorage
    {
        private readonly ITemporaryDeviceAccessor _temporaryDeviceAccessor;
        private readonly IScreenManager _screenManager;
        private readonly IDisplayUtilsNativeMethods _displayUtils;

        public DisplaySetupStorage(ITemporaryDeviceAccessor temporaryDeviceAccessor, IDisplayUtilsNativeMethods displayUtils, IScreenManager screenManager)
        {
            _temporaryDeviceAccessor = temporaryDeviceAccessor;
            _screenManager = screenManager;
            _displayUtils = displayUtils;
        }

        public Task<EyeTrackerToMonitorMapping>TryGetDisplaySetupForEyeTrackerAndMonitor(EyeTrackerUrl eyeTrackerUrl, string physicalMonitorInstanceId)
        {
            // Task.Run keeps the device calls off the caller's thread, and any exception they
            // throw surfaces when the returned task is awaited.
            return Task.Run(() => GetEyeTrackerToMonitorMapping(eyeTrackerUrl, physicalMonitorInstanceId));
        }

        private EyeTrackerToMonitorMapping GetEyeTrackerToMonitorMapping(EyeTrackerUrl eyeTrackerUrl, string physicalMonitorInstanceId)
        {
            _temporaryDeviceAccessor.Devices.Device.GetMountingGeometry(out var mountingGeometry);
            _temporaryDeviceAccessor.Devices.Device.GetDisplayArea(out var displayArea);

            var decomposedDisplayArea = DisplayAreaUtils.DecomposeDisplayArea(displayArea, new DisplayAreaGeometry(mountingGeometry.AngleDegrees, mountingGeometry.ExternalOffsetMm, mountingGeometry.InternalOffsetMm), out var size);
            // The size stored on the device is only the starting value, and a non-empty hint below
            // replaces it.
            Size monitorSizeMillimeters = new Size(size.X, size.Y);

            this.LogDebug($"Stored monitor size is {monitorSizeMillimeters.Width} by {monitorSizeMillimeters.Height} mm");

            // Instance ids are matched ignoring case by upper-casing both sides.
            var displayDevice = _screenManager.Current.DisplayDevices.FirstOrDefault(dd => dd.DeviceInstanceId.ToUpperInvariant() == physicalMonitorInstanceId.ToUpperInvariant());
            if (displayDevice != null)
            {
                var hintedSizeIfExists = displayDevice.SizeHint;
                // An empty hint keeps the size decomposed from the device's display area.
                if (!hintedSizeIfExists.IsEmpty)
                {
                    monitorSizeMillimeters = hintedSizeIfExists;
                }
            }

            this.LogDebug($"Display device monitor size is {monitorSizeMillimeters.Width} by {monitorSizeMillimeters.Height} mm");

            var externalOffset = decomposedDisplayArea.ExternalOffsetMillimeters;

            MonitorRotation rotation = _displayUtils.GetMonitorRotation(physicalMonitorInstanceId);
            // The swap runs after the hint is chosen, so it applies to either source; for example,
            // 530 by 300 becomes 300 by 530 for Rotate90, while other rotations keep the size as
            // it is.
            if (rotation == MonitorRotation.Rotate90 || rotation == MonitorRotation.Rotate270)
            {
                monitorSizeMillimeters = new Size(monitorSizeMillimeters.Height, monitorSizeMillimeters.Width);
                this.LogDebug($"Rotated monitor size is {monitorSizeMillimeters.Width} by {monitorSizeMillimeters.Height} mm");
            }

            // The external offset always comes from the decomposed display area, even when the
            // size came from the hint.
            return new EyeTrackerToMonitorMapping(eyeTrackerUrl, physicalMonitorInstanceId, monitorSizeMillimeters, externalOffset, rotation);
        }
    }
}
