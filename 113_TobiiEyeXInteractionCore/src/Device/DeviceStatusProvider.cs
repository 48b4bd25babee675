/*
 * Supplies the effective eye-tracking device status and enabled state by layering emulation
 * settings over two engine observers. Each getter returns the emulated value when one is set.
 * Otherwise it returns the observer's current value, or null when that value is missing or
 * invalid. Change events fire when an observer reports a change and when the matching emulation
 * setting changes, without checking whether the effective value differs.
 */
using System;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.EyeX.Interaction.Core.Settings;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Core.Device
{
	/// <summary>
	/// Observes the tracking device status indicating whether the tracking device is idle, 
	/// running or stopped.
	/// </summary>
	public class DeviceStatusProvider : IDeviceStatusProvider
	{
		private readonly IEyeTrackingDeviceStatusObserver _eyeTrackingDeviceStatusObserver;
		private readonly IEyeTrackingEnabledStateObserver _eyeTrackingEnabledStateObserver;
		private readonly IExtendedSettings _settings;

		public DeviceStatusProvider(IEyeTrackingDeviceStatusObserver eyeTrackingDeviceStatusObserver, IEyeTrackingEnabledStateObserver eyeTrackingEnabledStateObserver, IExtendedSettings settings)
		{
			_eyeTrackingDeviceStatusObserver = eyeTrackingDeviceStatusObserver;
			_eyeTrackingEnabledStateObserver = eyeTrackingEnabledStateObserver;
			_settings = settings;
			// The observer's payload is ignored; subscribers read the property again, which
			// applies emulation.
			_eyeTrackingDeviceStatusObserver.Changed += (sender, value) => NotifyDeviceStatusChanged();
			_eyeTrackingEnabledStateObserver.Changed += (sender, value) => NotifyEyeTrackerEnabledChanged();
			// Changing an emulation setting changes the effective value without any observer
			// event, so it needs its own notification.
			_settings.RegisterForChangeOf(x => x.Emulation.Device.TrackingStatus, NotifyDeviceStatusChanged);
			_settings.RegisterForChangeOf(x => x.Emulation.Device.IsEyeTrackerEnabled, NotifyEyeTrackerEnabledChanged);
		}

		public event EventHandler EyeTrackingDeviceStatusChanged;

		public event EventHandler EyeTrackingEnabledStateChanged;

		public EyeTrackingDeviceStatus? EyeTrackingDeviceStatus
		{
			get
			{
				// An emulated status wins even while the observer reports a valid real value.
				if (_settings.Emulation.Device.TrackingStatus.HasValue)
				{
					return _settings.Emulation.Device.TrackingStatus.Value;
				}

				var current = _eyeTrackingDeviceStatusObserver.CurrentValue;
				if (current == null || !current.IsValid)
					return null;
				else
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
				if (current == null || !current.IsValid)
					return null;
				else
					return current.Value;
			}
		}

		private void NotifyDeviceStatusChanged()
		{
			// Copying the delegate to a local means the null check and the call use the same
			// handler list.
			var handler = EyeTrackingDeviceStatusChanged;
			handler?.Invoke(this, EventArgs.Empty);
		}

		private void NotifyEyeTrackerEnabledChanged()
		{
			var handler = EyeTrackingEnabledStateChanged;
			handler?.Invoke(this, EventArgs.Empty);
		}
	}
}
