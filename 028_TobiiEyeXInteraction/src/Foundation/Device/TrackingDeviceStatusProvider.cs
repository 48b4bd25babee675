/*
 * Combines live observer values with emulation settings into the device status and enabled state
 * read by constraints such as TrackingDeviceStatusConstraint. An emulated value, when set, takes
 * precedence over the observer. Changes from either the observer or the matching emulation setting
 * raise the same argument-free event, so listeners must re-read the property to learn the new
 * value.
 */
using System;
using Tobii.EyeX.Interaction.Foundation.EngineStates;
using Tobii.EyeX.Interaction.Foundation.Settings;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Foundation.Device
{
    public class TrackingDeviceStatusProvider : ITrackingDeviceStatusProvider
    {
        private readonly IEyeTrackingDeviceStatusObserver _eyeTrackingDeviceStatusObserver;

        private readonly IEyeTrackingEnabledStateObserver _eyeTrackingEnabledStateObserver;

        private readonly IExtendedSettings _settings;

        public event EventHandler EyeTrackingDeviceStatusChanged;

        public event EventHandler EyeTrackingEnabledStateChanged;

        public TrackingDeviceStatusProvider(IEyeTrackingDeviceStatusObserver eyeTrackingDeviceStatusObserver,
            IEyeTrackingEnabledStateObserver eyeTrackingEnabledStateObserver, IExtendedSettings settings)
        {
            _eyeTrackingDeviceStatusObserver = eyeTrackingDeviceStatusObserver;
            _eyeTrackingEnabledStateObserver = eyeTrackingEnabledStateObserver;
            _settings = settings;

            // The observed value is discarded and only the notification is forwarded, keeping one
            // event for both real and emulated sources.
            _eyeTrackingDeviceStatusObserver.Changed += (sender, value) => NotifyDeviceStatusChanged();
            _eyeTrackingEnabledStateObserver.Changed += (sender, value) => NotifyEyeTrackerEnabledChanged();
            _settings.RegisterForChangeOf(x => x.Emulation.Device.TrackingStatus, NotifyDeviceStatusChanged);
            _settings.RegisterForChangeOf(x => x.Emulation.Device.IsEyeTrackerEnabled, NotifyEyeTrackerEnabledChanged);
        }

        public EyeTrackingDeviceStatus? EyeTrackingDeviceStatus
        {
            get
            {
                // Emulation overrides the real device: a set TrackingStatus is returned even when
                // the observer holds a valid value.
                if (_settings.Emulation.Device.TrackingStatus.HasValue)
                {
                    return _settings.Emulation.Device.TrackingStatus.Value;
                }

                var current = _eyeTrackingDeviceStatusObserver.CurrentValue;

                // A missing or invalid observer value yields null, which
                // TrackingDeviceStatusConstraint treats as unknown and leaves its level unchanged.
                if (current is null || !current.IsValid)
                {
                    return null;
                }

                return current.Value;
            }
        }

        public bool? EyeTrackingEnabledState
        {
            get
            {
                if (_settings.Emulation.Device.IsEyeTrackerEnabled.HasValue)
                {
                    return _settings.Emulation.Device.IsEyeTrackerEnabled.Value;
                }

                var current = _eyeTrackingEnabledStateObserver.CurrentValue;

                if (current is null || !current.IsValid)
                {
                    return null;
                }

                return current.Value;
            }
            set
            {
                // A null assignment is ignored, so callers cannot clear the emulated value through
                // this property.
                if (!value.HasValue)
                {
                    return;
                }

                // While emulation is active, the write goes to the emulation setting only and
                // leaves the real tracker untouched; otherwise it reaches the observer.
                if(_settings.Emulation.Device.IsEyeTrackerEnabled != null)
                {
                    _settings.Emulation.Device.IsEyeTrackerEnabled = value;
                    return;
                }

                _eyeTrackingEnabledStateObserver.SetValue(value.Value);
            }
        }

        private void NotifyDeviceStatusChanged()
        {
            EyeTrackingDeviceStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        private void NotifyEyeTrackerEnabledChanged()
        {
            EyeTrackingEnabledStateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
