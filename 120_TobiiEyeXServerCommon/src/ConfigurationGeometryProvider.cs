/*
 * Supplies the screen bounds and display size for display geometry, exported through MEF. It first
 * asks the active eye-tracking host, if that host can report geometry itself. Otherwise it reads
 * both values from configuration for the default eye tracker.
 */
using System.ComponentModel.Composition;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Config;
using Tobii.EyeX.EyeTracking;

namespace Tobii.EyeX.Server.Common
{
    [Export(typeof(IConfigurationGeometryProvider))]
    public class ConfigurationGeometryProvider : IConfigurationGeometryProvider
    {
        private readonly IEyeTrackingHost _eyeTrackingHost;
        private readonly IConfigurationProvider _configurationProvider;

        [ImportingConstructor]
        public ConfigurationGeometryProvider(
            [Import] IEyeTrackingHostManager eyeTrackingHostManager,
            [Import] IConfigurationProvider configurationProvider)
        {
            // The host is read once at construction, so a host that becomes active later is not
            // seen by this instance.
            _eyeTrackingHost = eyeTrackingHostManager.CurrentActiveHost;
            _configurationProvider = configurationProvider;
        }

        public bool TryGetGeometry(out Rectangle screenBounds, out Tobii.Tech.NETCommon.Mathematics.Size displaySize)
        {
            var configurationGeometryProvider = _eyeTrackingHost as IConfigurationGeometryProvider;
            if (configurationGeometryProvider != null)
            {
                // Delegation is complete, so configuration is not consulted when the host provides
                // geometry.
                return configurationGeometryProvider.TryGetGeometry(out screenBounds, out displaySize);
            }

            var defaultEyeTrackerUrl = _configurationProvider.GetDefaultEyeTrackerUrl();
            if (defaultEyeTrackerUrl == null)
            {
                screenBounds = Rectangle.Empty;
                displaySize = Tobii.Tech.NETCommon.Mathematics.Size.Empty;
                return true;
            }

            screenBounds = _configurationProvider.GetScreenBoundsPixels(defaultEyeTrackerUrl);
            var displayArea = _configurationProvider.GetDisplayArea(defaultEyeTrackerUrl);
            displaySize = displayArea != null ? displayArea.GetSize() : Tobii.Tech.NETCommon.Mathematics.Size.Empty;

            // Success depends only on the display size, so empty screen bounds alone still return
            // true.
            return (displaySize != Tobii.Tech.NETCommon.Mathematics.Size.Empty);
        }
    }
}
