/*
 * Builds the two kinds of dimmable screen from a ScreenInformation and logs which kind each screen
 * gets. The WMI variant takes the screen's device name and its first display device's instance id,
 * and every WMI screen this factory creates shares the same injected power-settings watcher and
 * brightness handler. The overlay variant takes the instance ids of all the screen's display
 * devices and the screen's bounds at the moment of creation.
 */
using System.Linq;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Displays;

namespace Tobii.Experience.Streaming.Actions.DimScreen
{
  public sealed class DimmableScreenFactory : IDimmableScreenFactory
  {
    private readonly IPowerSettingsWatcher _powerSettingsWatcher;
    private readonly IWmiBrightnessHandler _brightnessHandler;

    public DimmableScreenFactory(IPowerSettingsWatcher powerSettingsWatcher, IWmiBrightnessHandler brightnessHandler)
    {
      _powerSettingsWatcher = powerSettingsWatcher;
      _brightnessHandler = brightnessHandler;
    }


    public IWmiDimmableScreen CreateWmiDimmableScreen(ref ScreenInformation screen)
    {
      this.LogDebug($"Screen {screen.DeviceName} ({string.Join(", ", screen.DisplayDevices.Select(d => d.DeviceInstancePath))}) WMI dimmable");

      return new WmiDimmableScreen(screen.DeviceName, screen.FirstDisplayDevice.DeviceInstanceId, _powerSettingsWatcher, _brightnessHandler);
    }

    public IOverlayDimmableScreen CreateOverlayDimmableScreen(ref ScreenInformation screen)
    {
      this.LogDebug($"Screen {screen.DeviceName} ({string.Join(", ", screen.DisplayDevices.Select(d => d.DeviceInstancePath))}) not wmi dimmable");

      return new OverlayDimmableScreen(screen.DeviceName, screen.DisplayDevices.Select(x => x.DeviceInstanceId).ToArray(), screen.GetDiuScreenBounds());
    }
  }
}
