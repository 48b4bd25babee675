/*
 * Picks a dimming strategy per screen. When the WMI support check accepts the screen, it builds a
 * WMI-backed screen from the first display device's instance id plus the injected power controller
 * and power-settings watcher. Otherwise it builds an overlay screen that covers the screen's
 * bounds and lists the instance path of every display device.
 */
using System.Linq;
using Tobii.EyeX.Interaction.Core;
using Tobii.Tech.NETCommon.Displays;

namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    public sealed class DimmableScreenFactory : IDimmableScreenFactory
    {
        private readonly IScreenManager _screenManager;
        private readonly IMonitorPowerController _monitorPowerController;
        private readonly PowerManagementNativeMethods.IPowerSettingsWatcher _powerSettingsWatcher;

        public DimmableScreenFactory(IScreenManager screenManager, IMonitorPowerController monitorPowerController,
            PowerManagementNativeMethods.IPowerSettingsWatcher powerSettingsWatcher)
        {
            _screenManager = screenManager;
            _monitorPowerController = monitorPowerController;
            _powerSettingsWatcher = powerSettingsWatcher;
        }

        /// <summary>
        /// The cast on the first branch gives the conditional operator one common result type for
        /// both screen kinds.
        /// </summary>
        public IDimmableScreen Create(ref ScreenInformation screen)
        {
            return WmiDimmableScreen.IsSupportedForScreen(ref screen)
                ? (IDimmableScreen)new WmiDimmableScreen(screen.DeviceName, screen.FirstDisplayDevice.DeviceInstanceId, _monitorPowerController, _powerSettingsWatcher)
                : new OverlayDimmableScreen(screen.DeviceName, screen.DisplayDevices.Select(x => x.DeviceInstancePath).ToArray(), screen.GetDiuScreenBounds());
        }
    }
}
