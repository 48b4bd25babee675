namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Threading;
    using Tobii.EyeX.Interaction.Core.PowerManagementNativeMethods;
    using Tobii.Tech.NETCommon.Displays;
    using Tobii.Tech.NETCommon.Logging;

    /// <summary>
    /// The wmi dimmable screen.
    /// </summary>
    public class WmiDimmableScreen : DimmableScreenBase
    {
        private readonly string _monitorDeviceInstanceId;
        private readonly IMonitorPowerController _controller;
        private readonly IPowerSettingsWatcher _powerSettingsWatcher;
        private readonly object _powerStatusLock = new object();
        private bool _batterySaverEnabled;
        /// <summary>
        /// Battery saver brightness as a 0-1 fraction, seeded from the current brightness at
        /// construction and then assigned from the percentage change callback.
        /// </summary>
        private double _batterySaverBrightnessRatio;

        /// <summary>
        /// Initializes a new instance of the <see cref="WmiDimmableScreen"/> class.
        /// </summary>
        /// <param name="deviceName">
        /// The device Name.
        /// </param>
        /// <param name="monitorInstanceId">
        /// The monitor Instance Id.
        /// </param>
        /// <param name="controller">
        /// The controller.
        /// </param>
        /// <param name="powerSettingsWatcher">
        /// The power settings watcher.
        /// </param>
        public WmiDimmableScreen(string deviceName, string monitorInstanceId, IMonitorPowerController controller, IPowerSettingsWatcher powerSettingsWatcher)
            : base(deviceName, new[] { monitorInstanceId })
        {
            _monitorDeviceInstanceId = monitorInstanceId;
            _controller = controller;
            _powerSettingsWatcher = powerSettingsWatcher;
            _batterySaverBrightnessRatio = this.GetCurrentBrightness();
            _powerSettingsWatcher.BatterySaverStateChanged += OnBatterySaverStateChanged;
            _powerSettingsWatcher.BatterySaverBrightnessPercentageChanged += OnBatterySaverBrightnessPercentageChanged;
            _batterySaverEnabled = powerSettingsWatcher.IsBatterySaverOn;

            // Captures the brightness to return to. When battery saver is on, the saver ratio is
            // used instead of the measured brightness.
            DoCreateRestorePoint();
        }

        /// <inheritdoc />
        public override void Dispose()
        {
            _powerSettingsWatcher.BatterySaverBrightnessPercentageChanged -= OnBatterySaverBrightnessPercentageChanged;
            _powerSettingsWatcher.BatterySaverStateChanged -= OnBatterySaverStateChanged;
        }

        /// <inheritdoc />
        public override void CreateRestorePoint()
        {
            // Taken so the battery saver flag and ratio are read as a consistent pair against the
            // callbacks.
            lock (_powerStatusLock)
            {
                DoCreateRestorePoint();
            }
        }

        private void DoCreateRestorePoint()
        {
            this.CreateRestorePoint(_batterySaverEnabled ? _batterySaverBrightnessRatio : this.GetCurrentBrightness());
        }

        /// <summary>
        /// The is supported for screen.
        /// </summary>
        /// <param name="screen">
        /// The screen.
        /// </param>
        /// <returns>
        /// Whether brightness level of a screen is supported by WMI calls.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed. Suppression is OK here.")]
        public static bool IsSupportedForScreen(ref ScreenInformation screen)
        {
            // Mirrored screens are never supported. Otherwise only the first display device's WMI
            // capability decides.
            return !screen.IsDuplicated && screen.DisplayDevices[0].SupportsWmiBrightness;
        }

        /// <inheritdoc />
        public override double GetCurrentBrightness()
        {
            // The controller reports a 0-100 percentage, converted here to a fraction: 70 becomes
            // 0.7.
            return this._controller.GetCurrentBrightness(this._monitorDeviceInstanceId) / 100.0;
        }

        /// <inheritdoc />
        public override void SetBrightness(double brightness, CancellationToken token)
        {
            // The normalized target is scaled by the stored brightness: 0.5 with a stored 0.8
            // gives round(40.0) = 40 percent. Inputs within 0-1 keep the result within 0-100.
            var scaledBrightness = (byte)Math.Round(100 * brightness * StoredBrightness);
            this.LogDebug($"Setting (WMI) brightness for {IdForLogging} to: {scaledBrightness}, normalized: {brightness.ToString(CultureInfo.InvariantCulture)}");
            // A delay of 0 requests the new level at once.
            this._controller.SetBrightness(this._monitorDeviceInstanceId, 0, scaledBrightness);
        }

        /// <summary>
        /// Battery saver state callback
        /// </summary>
        /// <param name="status">
        /// True if the battery saver is enabled.
        /// </param>
        private void OnBatterySaverStateChanged(bool status)
        {
            this.LogDebug($"Battery saver state is set to {status}");

            lock (_powerStatusLock)
            {
                // Under the lock so CreateRestorePoint never sees the flag change mid-read.
                _batterySaverEnabled = status;
            }
        }

        /// <summary>
        /// Battery saver brightness callback
        /// </summary>
        /// <param name="value">
        /// Battery saver brightness percentage.
        /// </param>
        private void OnBatterySaverBrightnessPercentageChanged(double value)
        {
            this.LogDebug($"Battery saver brightness is set to {value} %");

            lock (_powerStatusLock)
            {
                // Converts the percentage to the 0-1 fraction that CreateRestorePoint stores. For
                // example, 40 becomes 0.4.
                _batterySaverBrightnessRatio = value / 100.0;
            }
        }
    }
}
