/*
 * Picks the dimming method for each screen. Screens that pass the WMI support check get a
 * WmiDimmableScreen tied to the first display device's instance id, the power controller and the
 * settings watcher; every other screen gets a window overlay over its bounds. ScreenDimmer calls
 * Create once per screen each time it rebuilds its screen list.
 */
using System.Linq;
using Tobii.EyeX.Interaction.Core.PowerManagementNativeMethods;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    /// <summary>
    /// Chooses the right kind of IDimmableScreen for the given ScreenInformation.
    /// </summary>
    public sealed class DimmableScreenFactory : IDimmableScreenFactory
    {
        private readonly IScreenManager _screenManager;
        
        private readonly IMonitorPowerController _monitorPowerController;
        private readonly IPowerSettingsWatcher _powerSettingsWatcher;

        public DimmableScreenFactory(IScreenManager screenManager, IMonitorPowerController monitorPowerController, IPowerSettingsWatcher powerSettingsWatcher)
        {
            _screenManager = screenManager;
            _monitorPowerController = monitorPowerController;
            _powerSettingsWatcher = powerSettingsWatcher;
        }

        /// <summary>
        /// The WMI check runs first, so the overlay is only the fallback; screen is passed by ref,
        /// so the check and constructors work on the caller's element.
        /// </summary>
        public IDimmableScreen Create(ref ScreenInformation screen)
        {
            if (WmiDimmableScreen.IsSupportedForScreen(ref screen))
            {
                this.LogDebug(
                    $@"Screen {screen.DeviceName} ({string.Join(@", ", screen.DisplayDevices.Select(d => d.DeviceInstancePath))}) WMI dimmable");
                return new WmiDimmableScreen(screen.DeviceName, screen.FirstDisplayDevice.DeviceInstanceId, _monitorPowerController, _powerSettingsWatcher);
            }

            this.LogDebug(
                $@"Screen {screen.DeviceName} ({string.Join(@", ", screen.DisplayDevices.Select(d => d.DeviceInstancePath))}) not wmi dimmable");
            // The overlay keeps every instance path, while the WMI screen above gets only the
            // first device's id.
            return new OverlayDimmableScreen(screen.DeviceName, screen.DisplayDevices.Select(x => x.DeviceInstancePath).ToArray(), screen.GetDiuScreenBounds());
        }
    }
}
