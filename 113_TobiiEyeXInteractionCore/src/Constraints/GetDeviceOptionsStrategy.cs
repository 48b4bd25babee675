/*
 * Builds a DeviceOptions flag set for power save and wake on gaze, and raises DeviceOptionsChanged
 * when that set changes. For each option, an emulation setting wins when it holds a value.
 * Otherwise the matching eye-tracker observer decides, and if it has no valid reading the previous
 * flag is kept. Both observers' Changed events and both settings callbacks lead to
 * OnEyeTrackerInfoChanged, which recomputes under a lock.
 */
using System;
using System.Linq.Expressions;
using Tobii.Interaction;
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.EyeX.Interaction.Core.Settings;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class GetDeviceOptionsStrategy : IGetDeviceOptionsStrategy
    {
        private readonly IEyeTrackerInfoPowerSaveObserver _eyeTrackerInfoIsPowerSaveCapableObserver;
        private readonly IEyeTrackerInfoWakeOnGazeObserver _eyeTrackerInfoIsWakeOnGazeCapableObserver;
        private readonly object _deviceOptionsLock = new object();
        private DeviceOptions _deviceOptions;
        private readonly IExtendedSettings _settings;
        /// <summary>
        /// Cached emulation overrides; null means no override, so the observer decides.
        /// </summary>
        private bool? _wakeOnGazeIsEnabled;
        private bool? _powerSaveIsEnabled;

        public GetDeviceOptionsStrategy(IExtendedSettings settings, IEyeTrackerInfoPowerSaveObserver powerSaveObserver, IEyeTrackerInfoWakeOnGazeObserver wakeOnGazeObserver)
        {
            _settings = settings;
            _eyeTrackerInfoIsPowerSaveCapableObserver = powerSaveObserver;
            _eyeTrackerInfoIsPowerSaveCapableObserver.Changed += OnEyeTrackerInfoChanged;
            _eyeTrackerInfoIsWakeOnGazeCapableObserver = wakeOnGazeObserver;
            _eyeTrackerInfoIsWakeOnGazeCapableObserver.Changed += OnEyeTrackerInfoChanged;

            _powerSaveIsEnabled = _settings.Emulation.Device.PowerSaveIsEnabled;
            _wakeOnGazeIsEnabled = _settings.Emulation.Device.WakeOnGazeIsEnabled;

            _settings.RegisterForChangeOf(x => x.Emulation.Device.PowerSaveIsEnabled, NotifyPowerSaveDeviceOptionsChanged);
            _settings.RegisterForChangeOf(x => x.Emulation.Device.WakeOnGazeIsEnabled, NotifyWakeOnGazeDeviceOptionsChanged);

            // Fills the initial value after the overrides are read; no handler can be attached yet
            // during construction.
            OnEyeTrackerInfoChanged(null, null);
        }

        public event EventHandler DeviceOptionsChanged;

        public DeviceOptions GetDeviceOptions()
        {
            lock (_deviceOptionsLock)
            {
                return _deviceOptions;
            }
        }

        private void OnEyeTrackerInfoChanged(object sender, EngineStateValue<bool> e)
        {
            lock (_deviceOptionsLock)
            {
                var newDeviceOptions = RefreshDeviceOptions();
                // Returning early on an equal value means the event fires only on a real change.
                if (newDeviceOptions == _deviceOptions)
                {
                    return;
                }

                _deviceOptions = newDeviceOptions;
            }

            // Raised outside the lock with null args, through a local copy of the handler list.
            var @event = DeviceOptionsChanged;
            @event?.Invoke(this, null);
        }

        private DeviceOptions RefreshDeviceOptions()
        {
            // Example: power-save override true, wake-on-gaze override null, wake observer
            // reporting false gives PowerSave only.
            var currentDeviceOptions = DeviceOptions.NoOptions;
            if (PowerSaveIsEnabled())
            {
                currentDeviceOptions |= DeviceOptions.PowerSave;
            }

            if (WakeOnGazeIsEnabled())
            {
                currentDeviceOptions |= DeviceOptions.WakeOnGaze;
            }

            return currentDeviceOptions;
        }

        private bool PowerSaveIsEnabled()
        {
            if (_powerSaveIsEnabled != null)
            {
                return _powerSaveIsEnabled.Value;
            }
            // With no valid observer value, the current flag is reused, so an invalid reading does
            // not flip the option; this reads _deviceOptions, which is only safe under the
            // caller's lock.
            if (_eyeTrackerInfoIsPowerSaveCapableObserver.IsValueNullOrInvalid())
            {
                return _deviceOptions.HasFlag(DeviceOptions.PowerSave);
            }
            return _eyeTrackerInfoIsPowerSaveCapableObserver.CurrentValue.Value;
        }

        private bool WakeOnGazeIsEnabled()
        {
            if (_wakeOnGazeIsEnabled != null)
            {
                return _wakeOnGazeIsEnabled.Value;
            }
            if (_eyeTrackerInfoIsWakeOnGazeCapableObserver.IsValueNullOrInvalid())
            {
                return _deviceOptions.HasFlag(DeviceOptions.WakeOnGaze);
            }
            return _eyeTrackerInfoIsWakeOnGazeCapableObserver.CurrentValue.Value;
        }

        private void NotifyPowerSaveDeviceOptionsChanged()
        {
            // Re-reads the setting, which may now be null and fall back to the observer, then
            // recomputes and notifies if the result differs.
            _powerSaveIsEnabled = _settings.Emulation.Device.PowerSaveIsEnabled;
            OnEyeTrackerInfoChanged(null, null);

        }
        private void NotifyWakeOnGazeDeviceOptionsChanged()
        {
            _wakeOnGazeIsEnabled = _settings.Emulation.Device.WakeOnGazeIsEnabled;
            OnEyeTrackerInfoChanged(null, null);
        }
    }
}
