  /*
   * Drives one monitor's brightness through a power controller that works in WMI percent, exposing
   * it as a value normalized against the monitor's restore point and any battery-saver reduction.
   * Battery-saver state and percentage arrive through watcher events and are stored under a lock.
   * Both feed the baseline that GetCurrentBrightness divides by and SetBrightness multiplies by,
   * so 1.0 maps back to the stored level. Restore points are stored with the battery-saver ratio
   * removed, and UpdateRestorePoint can carry them over from a replaced WMI screen.
   */
  using System;
  using System.Management;
  using Tobii.EyeX.Interaction.Core.PowerManagementNativeMethods;
  using Tobii.Tech.NETCommon.Displays;
  using Tobii.Tech.NETCommon.Logging;
  using System.Threading;
  using System.Globalization;
  
  namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
  {
      public class WmiDimmableScreen : DimmableScreenBase
      {
          private readonly string _monitorDeviceInstanceId;
  
          private readonly IMonitorPowerController _controller;
  
          private readonly IPowerSettingsWatcher _powerSettingsWatcher;
  
          /// <summary>
          /// Copied from the watcher at construction and afterwards updated only by its event.
          /// </summary>
          private bool _batterySaverEnabled;
  
          /// <summary>
          /// Battery-saver brightness as a fraction, for example 70 % becomes 0.7; null until the
          /// watcher reports a percentage.
          /// </summary>
          private double? _batterySaverBrightnessRatio;
  
          private readonly object _powerStatusLock = new object();
  
          /// <summary>
          /// The single monitor instance id also becomes the screen's only device instance path in
          /// the base class.
          /// </summary>
          public WmiDimmableScreen(string deviceName, string monitorInstanceId, IMonitorPowerController controller, IPowerSettingsWatcher powerSettingsWatcher) 
              : base(deviceName, new[] { monitorInstanceId })
          {
              _monitorDeviceInstanceId = monitorInstanceId;
              _controller = controller;
              _powerSettingsWatcher = powerSettingsWatcher;
              _powerSettingsWatcher.BatterySaverStateChanged += OnBatterySaverStateChanged;
              _powerSettingsWatcher.BatterySaverBrightnessPercentageChanged += OnBatterySaverBrightnessPercentageChanged;
              _batterySaverEnabled = powerSettingsWatcher.IsBatterySaverOn;
              if (powerSettingsWatcher.BatterySaverBrightnessPercentage.HasValue)
              {
                  _batterySaverBrightnessRatio = powerSettingsWatcher.BatterySaverBrightnessPercentage.Value / 100d;
              }
          }
  
          /// <summary>
          /// Only detaches the watcher handlers; the controller and watcher themselves are not
          /// disposed here.
          /// </summary>
          public override void Dispose()
          {
              _powerSettingsWatcher.BatterySaverBrightnessPercentageChanged -= OnBatterySaverBrightnessPercentageChanged;
              _powerSettingsWatcher.BatterySaverStateChanged -= OnBatterySaverStateChanged;
          }
  
          /// <summary>
          /// The lock keeps the saver flag and ratio from changing between reading the level and
          /// removing the ratio.
          /// </summary>
          public override void CreateRestorePoint()
          {
              lock (_powerStatusLock)
              {
                  DoCreateRestorePoint();
              }
          }
          
          private void DoCreateRestorePoint()
          {
              this.LogDebug($"{IdForLogging}: creating a restore point, battery saver = {_batterySaverEnabled}, ratio = {_batterySaverBrightnessRatio}");
              // Example: WMI reports 56 with battery saver on at 0.7, so 0.56 / 0.7 stores 0.8.
              var brightness = GetCurrentBrightnessUnmodified();
              this.LogDebug($"{IdForLogging} stored brightness = {brightness}");
              if (_batterySaverEnabled && _batterySaverBrightnessRatio.HasValue)
              {
                  // When battery saver is enabled and there is a calibrated brightness adjustment ratio, we need to reverse
                  // Undo the brightness adjustment we would add if battery saver was enabled: 
                  // The brightness adjustment will be reapplied by GetCurrentBrightness
                  brightness /= _batterySaverBrightnessRatio.Value;
                  this.LogDebug($"{IdForLogging} battery saver ratio = {_batterySaverBrightnessRatio.Value}, stored brightness = {brightness}");
              }

              CreateRestorePoint(brightness);
          }
  
          /// <summary>
          /// Duplicated screens are rejected, and only the first display device is checked for WMI
          /// brightness support.
          /// </summary>
          public static bool IsSupportedForScreen(ref ScreenInformation screen)
          {
              return (!screen.IsDuplicated && screen.DisplayDevices[0].SupportsWmiBrightness);
          }
  
          /// <summary>
          /// Raw WMI percent over 100, without the baseline, so a restore point records the real
          /// level.
          /// </summary>
          private double GetCurrentBrightnessUnmodified()
          {
              var wmiBrightness = _controller.GetCurrentBrightness(_monitorDeviceInstanceId);
              var normalizedWmiBrightness = wmiBrightness / 100d;
              this.LogDebug($"{IdForLogging} wmi = {wmiBrightness}, normalized = {normalizedWmiBrightness}");
              return normalizedWmiBrightness;
          }
  
          public override double GetCurrentBrightness()
          {
              var wmiBrightness = _controller.GetCurrentBrightness(_monitorDeviceInstanceId);
              // Example: stored 0.8 with battery saver off gives a baseline of 0.8, so WMI 40
              // reads as 40 / 80 = 0.5 and WMI 80 reads as 1.0.
              var normalizedWmiBrightness = wmiBrightness / (100d * GetBaselineBrightness());
              this.LogDebug($"{IdForLogging} wmi = {wmiBrightness}, normalized = {normalizedWmiBrightness}");
              return normalizedWmiBrightness;
          }
          
          private double GetBaselineBrightness()
          {
              // The baseline is the saver ratio, or 1.0 when saver is off or the ratio is unknown,
              // times the stored brightness, or 1.0 when no restore point is set. Example: saver
              // on at 0.7 and stored 0.8 give 0.56.
              var baseline = 1.0;
              // In WMI implementation, the battery saver mode is an adjustment to the brightness value level which stored/retrieved.
              // Since the WMI controller internally overrides the OS battery saver brightness adjustment, we have to add this logic here
              // to maintain some level of compatibility between functions when restoring/setting brightness values.
              if (_batterySaverEnabled)
              {
                  if (_batterySaverBrightnessRatio.HasValue)
                  {
                      baseline = _batterySaverBrightnessRatio.Value;
                      this.LogDebug($"{IdForLogging} bs ratio = {baseline}");
                  }
                  else
                  {
                      this.LogDebug($"{IdForLogging} bs ratio is <null>");
                  }
              }
              if (StoredBrightness.HasValue)
              {
                  baseline *= StoredBrightness.Value;
                  this.LogDebug($"{IdForLogging} restore point is set, stored = {StoredBrightness.Value}, " +
                         $"baseline brightness = {baseline}");
              }
              else
              {
                  this.LogDebug($"{IdForLogging} restore point is not set, baseline brightness = {baseline}");
              }
              this.LogDebug($"{IdForLogging} baseline brightness = {baseline}");
              return baseline;
          }
  
          public override void SetBrightness(double brightness, CancellationToken token)
          {
              // The baseline is recomputed on each call, so a battery-saver change applies from
              // the next step. Example: a baseline of 0.56 turns 1.0 into 56 and 0.5 into 28. This
              // override does not read the token.
              var intBaseline = GetBaselineBrightness();
              var wmiBrightnessValue = (byte)Math.Round(100d * brightness * intBaseline); // The WmiController internally handles WMI copy brightness.
              this.LogDebug($"Setting (WMI) brightness for {IdForLogging} to: {wmiBrightnessValue}, normalized: {brightness.ToString(CultureInfo.InvariantCulture)}");
              _controller.SetBrightness(_monitorDeviceInstanceId, 0, wmiBrightnessValue);
          }

          public override void UpdateRestorePoint(IDimmableScreen source, bool isDimmed)
          {
              // A source that is not WMI-based has no comparable restore state, so the current
              // level is recorded instead.
              var typedSource = source as WmiDimmableScreen;
              if (typedSource == null)
              {
                  this.LogDebug($"{IdForLogging} the source is not WMI dimmable");
                  CreateRestorePoint();
                  return;
              }
  
              // Only the ratio is copied; this object keeps its own battery-saver flag from its
              // watcher.
              _batterySaverBrightnessRatio = typedSource._batterySaverBrightnessRatio;
              this.LogDebug($"{IdForLogging} the source is WMI dimmable, ratio=" +
                     (_batterySaverBrightnessRatio.HasValue ? _batterySaverBrightnessRatio.Value.ToString(CultureInfo.InvariantCulture) : "<null>"));
              this.LogDebug($"{IdForLogging} is dimmed={isDimmed}, the source's restore point={(typedSource.StoredBrightness.HasValue ? typedSource.StoredBrightness.Value.ToString() : "<null>")}");
              // While dimmed, the hardware holds the dimmed level, so the source's stored level is
              // reused. Otherwise, or when the source has none, the current level is recorded.
              if (isDimmed)
              {
                  if (typedSource.StoredBrightness.HasValue)
                  {
                      CreateRestorePoint(typedSource.StoredBrightness.Value);
                      return;
                  }
              }
  
              CreateRestorePoint();
          }
  
          private void OnBatterySaverStateChanged(bool status)
          {
              this.LogDebug($"{IdForLogging} Battery saver state is set to {status}");
  
              lock (_powerStatusLock)
              {
                  // Only the cached flag changes; the restore point is not recomputed, and the
                  // next baseline uses the new state.
                  _batterySaverEnabled = status;
              }
          }
  
          private void OnBatterySaverBrightnessPercentageChanged(double value)
          {
              this.LogDebug($"{IdForLogging} Battery saver brightness is set to {value} %");
  
              lock (_powerStatusLock)
              {
                  // Only the cached ratio changes; the restore point is not recomputed, and the
                  // next baseline uses the new ratio.
                  _batterySaverBrightnessRatio = value / 100d;
              }
          }
      }
  }
