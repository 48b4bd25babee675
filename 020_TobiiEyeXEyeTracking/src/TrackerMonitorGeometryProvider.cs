/*
 * Answers screen-geometry questions for the tracker held in TrackerComponent by querying
 * IConfigurationProvider. A built-in tracker with neither gaze nor a writable display area is
 * taken to sit on the first non-removable monitor found, and every other tracker is looked up by
 * its Uri. Both Try methods return false with an empty value when the component is unset, no
 * monitor matches or a lookup throws; the display-size method also fails when no display area
 * exists.
 */
using System;
using System.Linq;
using Tobii.EyeX.Common.Extensions;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Config;

namespace Tobii.EyeX.EyeTracking
{
    using StateComponents;

    public class TrackerMonitorGeometryProvider
    {
        readonly IConfigurationProvider _configurationProvider;

        public TrackerMonitorGeometryProvider(IConfigurationProvider configurationProvider)
        {
            // A null provider is rejected with ArgumentException at construction, so later lookups
            // use it unchecked.
            if(configurationProvider == null) throw new ArgumentException("configurationProvider");
            _configurationProvider = configurationProvider;
        }

        /// <summary>
        /// Each Try call reads this property afresh, so switching trackers needs no new provider
        /// instance.
        /// </summary>
        public ITrackerComponent TrackerComponent { get; set; }

        public bool TryGetScreenBounds(out Rectangle screenBounds)
        {
            if (TrackerComponent == null)
            {
                this.LogWarning("Unable to get screen bounds: TrackerComponent not set");
                screenBounds = Rectangle.Empty;
                return false;
            }

            try
            {
                // Example: a built-in presence-only tracker gets the pixel bounds of the first
                // non-removable monitor, while an external tracker gets the bounds the provider
                // maps to its Uri.
                if (IsBuiltInNonGazeDevice())
                {
                    var builtInMonitorId = FindBuiltInMonitorId();
                    if (builtInMonitorId != null)
                    {
                        screenBounds = _configurationProvider.GetScreenBoundsPixels(builtInMonitorId);
                        return true;
                    }
                    this.LogWarning("Unable to get screen bounds: No built-in monitor found");
                }
                else
                {
                    // If IsBuiltInNonGazeDevice==false, then we can assume TrackerComponent.IntegrationType != IntegrationType.BuiltIn
                    screenBounds = _configurationProvider.GetScreenBoundsPixels(TrackerComponent.Uri);
                    return true;
                }
            }
            catch(Exception exception)
            {
                this.LogWarning("Unable to get screen bounds due to exception: " + exception.Message);
            }

            screenBounds = Rectangle.Empty;
            return false;
        }

        public bool TryGetDisplaySize(out Size displaySize)
        {
            if(TrackerComponent == null)
            {
                this.LogWarning("Unable to get display area: TrackerComponent not set");
                displaySize = Size.Empty;
                return false;
            }

            try
            {
                if (IsBuiltInNonGazeDevice())
                {
                    var builtInMonitorId = FindBuiltInMonitorId();
                    if(builtInMonitorId != null)
                    {
                        // The built-in branch uses the monitor's size hint, whereas the other
                        // branch uses the size of the tracker's configured display area, so the
                        // two sources can differ.
                        displaySize = _configurationProvider.GetMonitorSizeHint(builtInMonitorId);
                        return true;
                    }
                    this.LogWarning("Unable to get display area: No built-in monitor found");
                }
                else
                {
                    // If IsBuiltInNonGazeDevice==false, then we can assume TrackerComponent.IntegrationType != IntegrationType.BuiltIn
                    var displayArea = _configurationProvider.GetDisplayArea(TrackerComponent.Uri);
                    // A null display area makes the call fail without any exception being thrown.
                    if (displayArea != null)
                    {
                        displaySize = displayArea.GetSize();
                        return true;
                    }
                }
            }
            catch(Exception exception)
            {
                this.LogWarning("Unable to get display area due to exception: " + exception.Message);
            }

            displaySize = Size.Empty;
            return false;
        }

        /// <summary>
        /// Flattens the monitors of every display device in the order the provider lists them and
        /// picks the first non-removable one, or null when there is none.
        /// </summary>
        Config.PhysicalMonitorInstanceId FindBuiltInMonitorId()
        {
            return _configurationProvider.GetAvailableDisplayDevices()
                .SelectMany(displayDevice => _configurationProvider.GetAvailableMonitors(displayDevice))
                .FirstOrDefault(monitorInstanceId => !_configurationProvider.MonitorIsRemovable(monitorInstanceId));
        }

        bool IsBuiltInNonGazeDevice()
        {
            // All three conditions must hold; a tracker with gaze or with a writable display area
            // takes the Uri-based path.
            return TrackerComponent.IsBuiltIn && !TrackerComponent.HasGaze && !TrackerComponent.HasWritableDisplayArea;
        }
    }
}
