using System;
using Tobii.Tech.NETCommon.Logging;
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.EyeX.Interaction.Core.Settings;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.EyeX.Model;

namespace Tobii.EyeX.Interaction.Core.Capabilities
{
	/// <summary>
	/// Deduces the device capabilities of the device and provides this information via different properties
	/// </summary>
	public class DeviceCapabilityProvider : IDeviceCapabilityProvider
	{
		private readonly IExtendedSettings _settings;

		private readonly EngineStateObserver<int> _capabilityObserver;

		/// <summary>
		/// Current device capability of the connected device
		/// </summary>
		private DeviceCapability _currentDeviceCapability;

		/// <summary>
		/// Highest device capability that has ever been connected to this device.
		/// i.e. if a device has once been gaze and presence capable but now only presence capable, the property will
		/// still return the value DeviceCapability.Gaze | DeviceCapability.Presence
		/// </summary>
		private DeviceCapability _highestEverConnectedDeviceCapability;

		/// <summary>
		/// The most recent device capability that is not affected by emulation settings. This can be used to determine
		/// what the current real capability would be if emulation took place later.
		/// </summary>
		private DeviceCapability _latestRealDeviceCapability;

		/// <summary>
		/// Creates a deviceCapabilityProvider using the given context
		/// </summary>
		/// <param name="settings">An implementation offering access to the settings</param>
		public DeviceCapabilityProvider(IExtendedSettings settings, IContext context)
		{
			_settings = settings;
			_capabilityObserver = new EngineStateObserver<int>(context, "capabilities.gazeTracking.availability");
			_capabilityObserver.Changed += OnCapabilityChanged;
			_settings.SettingsUpdated += SettingsOnSettingsUpdated;
			// Reads the persisted highest-ever value before the engine reports anything, so the
			// highest-ever constraints have a value from the start.
			ReadLatestDeviceTypeFromSettings();
			_settings.RegisterForChangeOf(x => x.Emulation.Device.HasCapabilityPresence, UpdateCurrentDeviceCapability);
			_settings.RegisterForChangeOf(x => x.Emulation.Device.HasCapabilityGaze, UpdateCurrentDeviceCapability);
		}

		/// <summary>
		/// Notify when current device capability has changed
		/// </summary>
		public event EventHandler CurrentCapabilityChanged;

		/// <summary>
		/// Notify when Highest device capability that has ever been connected to this device, has changed
		/// </summary>
		public event EventHandler HighestEverCapabilityChanged;

		public DeviceCapability CurrentDeviceCapability
		{
			get { return _currentDeviceCapability; }
		}

		/// <summary>
		/// The setter only lets the value grow. It ignores None, and once a value is set it accepts
		/// only values containing Gaze, and only while the stored value has Presence. Each accepted
		/// value is written to the persistent settings.
		/// </summary>
		public DeviceCapability HighestEverConnectedDeviceCapability
		{
			get { return _highestEverConnectedDeviceCapability; }
			set
			{
				if (value == _highestEverConnectedDeviceCapability)
				{
					return; //The value has not changed. Ignore the update.
				}

				if (value == DeviceCapability.None)
				{
					return; // Setting the HighestEverConnectedDeviceCapablity to None makes no sense
				}

				if (_highestEverConnectedDeviceCapability == DeviceCapability.None ||
					(_highestEverConnectedDeviceCapability.HasFlag(DeviceCapability.Presence) &&
					 value.HasFlag(DeviceCapability.Gaze) &&
					 value.HasFlag(_highestEverConnectedDeviceCapability)))
				{
					// We only allow updates to the upper left region in the state chart including filling in gaps.
					// e.g. while presence cap, only allow Gaze|Presence.
					// Gaze|Presence is the max.
					_highestEverConnectedDeviceCapability = value;
					// This write goes to persistent settings. If that raises SettingsUpdated, the
					// value read back equals the stored one, so the early return ends the loop.
					_settings.PersistentSettings.LatestDeviceCapabilities = (int)_highestEverConnectedDeviceCapability;
					HighestEverCapabilityChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		private void OnCapabilityChanged(object sender, EngineStateValue<int> e)
		{
			// Invalid engine values are dropped, so the last real capability is kept.
			if (e == null || !e.IsValid)
				return;

			// Any engine value other than 1, 2 or 3 leaves the last real capability unchanged, but
			// emulation is still applied again below.
			if (e.Value == 1) // Gaze device
			{
				_latestRealDeviceCapability = DeviceCapability.Gaze | DeviceCapability.Presence;
				this.LogDebug("Gaze device connected.");
			}
			else if (e.Value == 2) // Presence device
			{
				_latestRealDeviceCapability = DeviceCapability.Presence;
				this.LogDebug("Presence device connected.");
			}
			else if (e.Value == 3) // No device
			{
				_latestRealDeviceCapability = DeviceCapability.None;
				this.LogDebug("No device connected.");
			}

			UpdateCurrentDeviceCapability();
		}

		private void SettingsOnSettingsUpdated(object sender, SettingsUpdatedEventArgs settingsUpdatedEventArgs)
		{
			ReadLatestDeviceTypeFromSettings();
		}

		private void ReadLatestDeviceTypeFromSettings()
		{
			// The persisted integer is cast without a range check, so values outside the defined
			// flags pass through to the setter.
			HighestEverConnectedDeviceCapability = (DeviceCapability)_settings.PersistentSettings.LatestDeviceCapabilities;
		}

		/// <summary>
		/// Sets the current device capability from the latest real capability corrected by emulation, and also 
		/// adjusts the persisted settings and the highest ever connected device capability
		/// </summary>
		private void UpdateCurrentDeviceCapability()
		{
			// The real capability is stored separately from emulation. Clearing an emulation
			// setting can then restore the real value without waiting for the engine.
			var correctedCapability = CorrectWithEmulation(_latestRealDeviceCapability);
			if (correctedCapability == _currentDeviceCapability)
				return;

			_currentDeviceCapability = correctedCapability;
			CurrentCapabilityChanged?.Invoke(this, null);

			// Emulated capabilities also feed the highest-ever value and its persisted copy,
			// subject to the setter's only-grow rule.
			HighestEverConnectedDeviceCapability = _currentDeviceCapability;
		}

		private DeviceCapability CorrectWithEmulation(DeviceCapability deviceCapability)
		{
			// Presence is applied first, then Gaze. For example, a real Presence (1) with
			// HasCapabilityGaze true and presence emulation unset becomes 3.
			if (_settings.Emulation.Device.HasCapabilityPresence != null)
			{
				deviceCapability = _settings.Emulation.Device.HasCapabilityPresence.Value
									? deviceCapability | DeviceCapability.Presence
									: deviceCapability & ~DeviceCapability.Presence;
			}

			if (_settings.Emulation.Device.HasCapabilityGaze != null)
			{
				deviceCapability = _settings.Emulation.Device.HasCapabilityGaze.Value
									? deviceCapability | DeviceCapability.Gaze
									: deviceCapability & ~DeviceCapability.Gaze;
			}

			return deviceCapability;
		}
	}
}
