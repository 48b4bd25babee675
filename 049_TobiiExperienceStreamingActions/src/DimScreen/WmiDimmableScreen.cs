/*
 * Dims a monitor by setting its hardware brightness through WMI, using values relative to a
 * restore point kept by the base class. Reads divide by that point and writes multiply by it, so
 * 1.0 means the stored level. Battery saver state and its brightness percentage arrive as watcher
 * events. They are guarded by one lock, which CreateRestorePoint also holds, so a restore point is
 * computed from one consistent pair of settings.
 */
using System;
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Displays;

namespace Tobii.Experience.Streaming.Actions.DimScreen
{
    internal sealed class WmiDimmableScreen : DimmableScreenBase, IWmiDimmableScreen
    {
        private readonly string _monitorDeviceInstanceId;
        private readonly IPowerSettingsWatcher _powerSettingsWatcher;
        private readonly IWmiBrightnessHandler _brightnessHandler;

        /// <summary>
        /// Updated from watcher events. The ratio is the battery saver percentage divided by 100
        /// and stays null until the watcher reports a percentage.
        /// </summary>
        private bool _batterySaverEnabled;
        private double? _batterySaverBrightnessRatio;
        private readonly object _powerStatusLock = new object();

        /// <summary>
        /// Subscribes to both watcher events before reading their initial values; Dispose removes
        /// both subscriptions.
        /// </summary>
        public WmiDimmableScreen(string deviceName, string monitorInstanceId, IPowerSettingsWatcher powerSettingsWatcher, IWmiBrightnessHandler brightnessHandler)
            : base(deviceName, new[] { monitorInstanceId })
        {
            _monitorDeviceInstanceId = monitorInstanceId;

            _powerSettingsWatcher = powerSettingsWatcher;
            _powerSettingsWatcher.BatterySaverStateChanged += OnBatterySaverStateChanged;
            _powerSettingsWatcher.BatterySaverBrightnessPercentageChanged +=
                OnBatterySaverBrightnessPercentageChanged;
            _brightnessHandler = brightnessHandler;

            // initialize battery saver settings
            _batterySaverEnabled = powerSettingsWatcher.IsBatterySaverOn;
            if (powerSettingsWatcher.BatterySaverBrightnessPercentage.HasValue)
            {
                _batterySaverBrightnessRatio = powerSettingsWatcher.BatterySaverBrightnessPercentage.Value / 100.0;
            }
        }

        public override void Dispose()
        {
            _powerSettingsWatcher.BatterySaverBrightnessPercentageChanged -=
                OnBatterySaverBrightnessPercentageChanged;
            _powerSettingsWatcher.BatterySaverStateChanged -= OnBatterySaverStateChanged;
        }

        public override void CreateRestorePoint()
        {
            lock (_powerStatusLock)
            {
                DoCreateRestorePoint();
            }
        }

        /// <summary>
        /// Example: WMI brightness 30 gives 0.3. With battery saver on at 50 percent, the stored
        /// point becomes 0.3 / 0.5 = 0.6, so a later SetBrightness(1.0) writes 60.
        /// </summary>
        private void DoCreateRestorePoint()
        {
            this.LogDebug($"{IdForLogging}: creating a restore point, battery saver = {_batterySaverEnabled}, ratio = {_batterySaverBrightnessRatio}");
            double restoreBrightness = GetCurrentBrightnessUnmodified();
            this.LogDebug($"{IdForLogging} stored brightness = {restoreBrightness}");

            if (_batterySaverEnabled && _batterySaverBrightnessRatio.HasValue)
            {
                // in battery saver mode, set target brightness so that restore set at 100% will restore
                // the current screen brightness when latest restore point was recorded
                restoreBrightness = restoreBrightness / _batterySaverBrightnessRatio.Value;

                this.LogDebug($"{IdForLogging} battery saver ratio = {_batterySaverBrightnessRatio.Value}, stored brightness = {restoreBrightness}");
            }

            CreateRestorePoint(restoreBrightness);
        }

        /// <summary>
        /// Only screens that are not duplicated qualify, and only the first display device's WMI
        /// support is checked.
        /// </summary>
        public static bool IsSupportedForScreen(ref ScreenInformation screen)
        {
            return !screen.IsDuplicated && screen.DisplayDevices[0].SupportsWmiBrightness;
        }

        /// <summary>
        /// Returns the raw WMI level divided by 100, ignoring the restore point and battery saver;
        /// used only when recording a restore point.
        /// </summary>
        private double GetCurrentBrightnessUnmodified()
        {
            byte wmiBrightness = _brightnessHandler.GetCurrentBrightness(_monitorDeviceInstanceId);
            double normalized = wmiBrightness / 100.0;

            this.LogDebug($"{IdForLogging} wmi = {wmiBrightness}, normalized = {normalized}");

            return normalized;
        }

        /// <summary>
        /// Reports brightness relative to a baseline: the restore point, times the battery saver
        /// ratio when the saver is on. Example: WMI 40, restore point 0.8 and ratio 0.5 give 40 /
        /// (100 * 0.4) = 1.0. A zero baseline returns the raw 0 to 100 level undivided instead of
        /// dividing by zero.
        /// </summary>
        public override double GetCurrentBrightness()
        {
            byte wmiBrightness = _brightnessHandler.GetCurrentBrightness(_monitorDeviceInstanceId);
            var baseline = GetBaselineBrightness();
            double normalized = baseline == 0.0 ? wmiBrightness : wmiBrightness / (100.0*baseline);

            this.LogDebug($"{IdForLogging} wmi = {wmiBrightness}, normalized = {normalized}");

            return normalized;
        }

        /// <summary>
        /// With no restore point recorded, 1 is used, so values map straight to percentages.
        /// </summary>
        private double GetRestorePointBrightness()
        {
            return RestorePoint ?? 1;
        }

        private double GetBaselineBrightness()
        {
            double baseline = GetRestorePointBrightness();
            if (_batterySaverEnabled && _batterySaverBrightnessRatio.HasValue)
            {
                baseline *= _batterySaverBrightnessRatio.Value;
            }
            return baseline;
        }

        /// <summary>
        /// Scales by the restore point only, not by the battery saver ratio. For example,
        /// brightness 0.5 with restore point 0.8 writes round(40) = 40, with zero transition delay.
        /// </summary>
        private void SetBrightness(double brightness)
        {
            byte wmi = (byte)Math.Round(100.0 * brightness * GetRestorePointBrightness());
            _brightnessHandler.SetBrightness(_monitorDeviceInstanceId, 0, wmi);
        }

        /// <summary>
        /// The work is done synchronously and the token is not consulted.
        /// </summary>
        public override async Task SetBrightness(double brightness, System.Threading.CancellationToken token)
        {
            SetBrightness(brightness);
            await Task.CompletedTask;
        }

        /// <summary>
        /// Evaluates and writes each value in a loop on the calling thread with no awaits between
        /// steps. The returned task therefore completes only after ShouldEvaluate turns false.
        /// </summary>
        public override async Task AnimateBrightness(IAnimatedBrightness animatedBrightness)
        {
            while (animatedBrightness.ShouldEvaluate)
            {
                SetBrightness(animatedBrightness.ComputeValue());
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// The lock keeps this change from landing while a restore point is being recorded.
        /// </summary>
        private void OnBatterySaverStateChanged(bool status)
        {
            this.LogDebug($"{IdForLogging} Battery saver state is set to {status}");
            lock (_powerStatusLock)
            {
                _batterySaverEnabled = status;
            }
        }

        /// <summary>
        /// Example: a value of 70 percent stores a ratio of 0.7.
        /// </summary>
        private void OnBatterySaverBrightnessPercentageChanged(double value)
        {
            this.LogDebug($"{IdForLogging} Battery saver brightness is set to {value} %");
            lock (_powerStatusLock)
            {
                _batterySaverBrightnessRatio = value / 100.0;
            }
        }
    }
}
