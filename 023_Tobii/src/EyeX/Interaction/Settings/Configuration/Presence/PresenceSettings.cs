/*
 * Module settings for presence features. The root constructor creates dim-screen, aggregator,
 * stay-awake and wake-on-approach settings on the same root, while the parameterless constructor
 * passes null and leaves all four null. The module's own values are a power-scheme switch, an
 * enabled flag and a timeout in seconds, each stored as a string under its property name and
 * parsed on read. The attributes require a minimum Windows version, presence capability, tracking
 * status, a license, display rotation, a tracked monitor and battery saver off.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;
using WindowsVersion = Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes.WindowsVersionEnum;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Presence
{
	/// <summary>
	/// The first three conditions name no ConstraintLevel values. The license maps false to
	/// NotAvailable, and the last three map false to Disabled.
	/// </summary>
	[WindowsVersionConstraint(WindowsMinVersion = WindowsVersion.Win81_R2)]
	[TrackingDeviceCapabilityEnablabilityConstraint(
		DeviceCapability = DeviceCapability.UserPresence|DeviceCapability.Presence)]
	[TrackingDeviceStatusConstraint(RequiredDeviceStatus = DeviceStatus.Tracking)]
	[LicenseConstraint(
		LicenseGuid = "ed20d24c-8cfb-4537-9e52-570fdbc16a2d",
		TrueValue = ConstraintLevel.Enabled,
		FalseValue = ConstraintLevel.NotAvailable)]
	[DisplayRotationConstraint(TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.Disabled)]
	[TrackedMonitorConstraint(TrackedMonitorStatus = TrackedMonitorStatus.Tracked, TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.Disabled)]
	[BatterySaverConstraint(BatterySaverStatus = BatterySaverStatus.Off, TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.Disabled)]
	public class PresenceSettings : SettingsBase, IModuleSettings
	{
		public PresenceSettings(SettingsRoot settingsRoot)
			: base(settingsRoot)
		{
			this.DimScreen = new DimScreenSettings(settingsRoot);
			this.PresenceAggregator = new PresenceAggregatorSettings(settingsRoot);
			this.StayAwake = new StayAwakeSettings(settingsRoot);
			this.WakeOnApproach = new WakeOnApproachSettings(settingsRoot);
		}

		public PresenceSettings()
			: base(null)
		{
		}

		public virtual DimScreenSettings DimScreen { get; private set; }
		public virtual StayAwakeSettings StayAwake { get; private set; }
		public WakeOnApproachSettings WakeOnApproach { get; private set; }
		/// <summary>
		/// Unlike its siblings, this property has a public setter, so callers can replace the
		/// aggregator object after construction.
		/// </summary>
		public PresenceAggregatorSettings PresenceAggregator { get; set; }

		[Setting("False")]
		public bool ChangePowerSchemeEnabled
		{
			get { return Convert.ToBoolean(this.GetPropertyValue("ChangePowerSchemeEnabled")); }
			set { this.SetPropertyValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture), "ChangePowerSchemeEnabled"); }
		}

		[Setting("True")]
		public bool Enabled
		{
			get { return Convert.ToBoolean(this.GetPropertyValue("Enabled")); }
			set { this.SetPropertyValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture), "Enabled"); }
		}

		/// <summary>
		/// The value is in seconds; a stored 300 means 300 / 60 = five minutes.
		/// </summary>
		[Setting("300")]
		public int TurnOffLovelandTimeoutS
		{
			get { return Convert.ToInt32(this.GetPropertyValue("TurnOffLovelandTimeoutS")); }
			set { this.SetPropertyValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture), "TurnOffLovelandTimeoutS"); }
		}
	}
}
