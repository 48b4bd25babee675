using System;
using Tobii.Configuration.Common.DisplayUtils;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.MonitorMapping
{
    /// <summary>
    /// Create a screen plane setup from scratch or based on a previous mapping when the display has not changed since last setup.
    /// </summary>
    public class MovingLinesScreenPlaneSetupFactory : IMovingLinesScreenPlaneSetupFactory
    {
        private readonly IDisplayUtilsNativeMethods _nativeMethods;

        public MovingLinesScreenPlaneSetupFactory(IDisplayUtilsNativeMethods nativeMethods)
        {
            _nativeMethods = nativeMethods;
        }

        /// <summary>
        /// Create a moving lines screen plane setup given device specifications and mapping of
        /// tracker and monitor. Mapping may be null. If supplied it will attempt to create the
        /// set up from the mapping information. Only success if the device is still in the same
        /// orientation as was the monitor when mapping was done.
        /// </summary>
        public MovingLinesScreenPlaneSetup CreateMovingLinesScreenPlaneSetup(string monitorInstanceId, CachedEyeTrackerData eyeTrackerData, EyeTrackerToMonitorMapping eyeTrackerToMonitorMapping)
        {
            // A usable previous mapping wins; otherwise the setup is estimated from the size hint
            // or the default width.
            return GetSelectedScreenPlaneSetup(eyeTrackerData.EyeTrackerSpecifications, eyeTrackerToMonitorMapping) ??
                   EstimateMovingLinesScreenPlaneSetup(monitorInstanceId, eyeTrackerData.EyeTrackerSpecifications);
        }

        private bool IsMappingValid(EyeTrackerToMonitorMapping monitorMapping)
        {
            if (monitorMapping == null)
            {
                return false;
            }
            // Rejects zero or negative sizes so the aspect ratio and the later width divisions get
            // a non-zero value.
            if (monitorMapping.MonitorSizeMillimeters.Width < double.Epsilon || monitorMapping.MonitorSizeMillimeters.Height < double.Epsilon)
            {
                return false;
            }
            if (monitorMapping.Rotation != _nativeMethods.GetMonitorRotation(monitorMapping.MonitorInstanceId))
            {
                // monitor rotation has changed, can't use previous mapping
                return false;
            }

            // NaN fails every comparison, so the epsilon checks above let it through and it has to
            // be tested separately.
            return !(double.IsNaN(monitorMapping.MonitorSizeMillimeters.Width) || double.IsNaN(monitorMapping.MonitorSizeMillimeters.Height));
        }

        private MovingLinesScreenPlaneSetup GetSelectedScreenPlaneSetup(EyeTrackerSpecifications eyeTrackerSpecifications, EyeTrackerToMonitorMapping previousMapping)
        {
            if (eyeTrackerSpecifications == null || !IsMappingValid(previousMapping))
            {
                return null;
            }

            var previousMonitorAspectRatio = new AspectRatio(previousMapping.MonitorSizeMillimeters.Width, previousMapping.MonitorSizeMillimeters.Height);
            // A mapping whose stored size gives an Unknown orientation is dropped in favour of a
            // fresh estimate.
            if (previousMonitorAspectRatio.Orientation == MonitorOrientation.Unknown)
            {
                return null;
            }

            return new MovingLinesScreenPlaneSetup(eyeTrackerSpecifications,
                previousMonitorAspectRatio,
                previousMapping.MonitorSizeMillimeters,
                previousMapping.ExternalOffsetMillimeters.X);
        }

        private static Size? TryGetScreenSizeHint(string monitorInstanceId, IDisplayUtilsNativeMethods nativeMethods)
        {
            // Bounds are read before the try block, so a ConfigurationException thrown here is not
            // caught below.
            var realScreenBounds = nativeMethods.GetDisplayDeviceBounds(monitorInstanceId);
            nativeMethods?.LogInfo($"{nameof(TryGetScreenSizeHint)}: screen bounds {realScreenBounds.Width}, {realScreenBounds.Height}");
            try
            {
                var sizeHint = nativeMethods.TryGetMonitorSizeHint(monitorInstanceId);
                if (!sizeHint.HasValue)
                {
                    return null;
                }

                var rotation = nativeMethods.GetMonitorRotation(monitorInstanceId);
                if (rotation == MonitorRotation.Rotate90Degrees
                    || rotation == MonitorRotation.Rotate270Degrees)
                {
                    // Size hint is in the "rotation = 0" coordinate system. So if the screen is in an 
                    // orientation where its panels are rotated (is either vertical or horizontal lines
                    // that should be measured) then we should transpose the hint.
                    sizeHint = new Size(sizeHint.Value.Height, sizeHint.Value.Width);
                    nativeMethods?.LogDebug($"{nameof(TryGetScreenSizeHint)}: screen is rotated, transposed the size hint to {sizeHint.Value}");
                }

                nativeMethods?.LogInfo($"{nameof(TryGetScreenSizeHint)}: Screen Size Hint {sizeHint.Value.Width}, {sizeHint.Value.Height}");
                var screenSizeHintRatio = new AspectRatio(sizeHint.Value.Width, sizeHint.Value.Height);
                var realScreenRatio = new AspectRatio(realScreenBounds);

                nativeMethods?.LogInfo($"{nameof(TryGetScreenSizeHint)}: Screen Size Hint Aspect Ratio {screenSizeHintRatio}, Real Aspect ratio {realScreenRatio}" );

                // A hint whose ratio differs from the pixel bounds' ratio by more than the 0.1
                // tolerance is dropped, and the default width is used.
                if (!screenSizeHintRatio.IsSameAspectRatio(realScreenRatio, 0.1))
                {
                    // Most likely monitor size hint is wrong as it returns a faulty aspect ratio
                    nativeMethods?.LogDebug($"{nameof(TryGetScreenSizeHint)}: Most likely monitor size hint is wrong as it returns a faulty aspect ratio");
                    return null;
                }

                return sizeHint;
            }
            catch (ConfigurationException ex)
            {
                // A failure to read the hint is logged and treated the same as having no hint.
                nativeMethods?.LogDebug(nameof(TryGetScreenSizeHint), ex);
            }

            return null;
        }

        private MovingLinesScreenPlaneSetup EstimateMovingLinesScreenPlaneSetup(string monitorInstanceId, EyeTrackerSpecifications eyeTrackerSpecifications)
        {
            if (eyeTrackerSpecifications == null)
            {
                throw new ArgumentNullException(nameof(eyeTrackerSpecifications));
            }
            if (monitorInstanceId == null)
            {
                throw new ArgumentNullException(nameof(monitorInstanceId));
            }
            // A null hint makes the setup start from the default width.
            var monitorSizeHintMillimeters = TryGetScreenSizeHint(monitorInstanceId, _nativeMethods);
            var screenPixelBounds = _nativeMethods.GetDisplayDeviceBounds(monitorInstanceId);
            // The aspect ratio always comes from the pixel bounds, even when a size hint exists.
            var monitorAspectRatio = new AspectRatio(screenPixelBounds);
            return new MovingLinesScreenPlaneSetup(eyeTrackerSpecifications, monitorAspectRatio, monitorSizeHintMillimeters);
        }

    }
}
