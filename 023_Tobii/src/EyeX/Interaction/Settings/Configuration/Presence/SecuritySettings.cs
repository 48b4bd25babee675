/*
 * Module settings that bundle six security-related feature objects: lock windows, blur screen,
 * Windows Hello, peeker, peeker map and foveated privacy. All six are built on the root passed in,
 * and the parameterless constructor passes null and builds none of them. The only value kept
 * directly is an enabled flag, stored as a string and parsed on read. The availability attributes
 * match those of PresenceSettings, apart from the license identifier.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Configuration.FoveatedPrivacy;
using Tobii.EyeX.Interaction.Settings.Framework;
using WindowsVersion = Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes.WindowsVersionEnum;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Presence
{
	[WindowsVersionConstraint(WindowsMinVersion = WindowsVersion.Win81_R2)]
	[TrackingDeviceCapabilityEnablabilityConstraint(
		DeviceCapability = DeviceCapability.UserPresence | DeviceCapability.Presence)]
	[TrackingDeviceStatusConstraint(RequiredDeviceStatus = DeviceStatus.Tracking)]
	[LicenseConstraint(
		LicenseGuid = "34ca81ae-ef9b-4de4-a298-7e5ec30639f1",
		TrueValue = ConstraintLevel.Enabled,
		FalseValue = ConstraintLevel.NotAvailable)]
	[DisplayRotationConstraint(TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.Disabled)]
	[TrackedMonitorConstraint(TrackedMonitorStatus = TrackedMonitorStatus.Tracked, TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.Disabled)]
	[BatterySaverConstraint(BatterySaverStatus = BatterySaverStatus.Off, TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.Disabled)]
	public class SecuritySettings : SettingsBase, IModuleSettings
	{
		public SecuritySettings()
			: base(null)
		{
		}

		/// <summary>
		/// Every child receives the same root, so all of them read and write one store.
		/// </summary>
		public SecuritySettings(SettingsRoot root)
			: base(root)
		{
			this.LockWindows = new LockWindowsSettings(root);
			this.BlurScreen = new BlurScreenSettings(root);
			this.WindowsHello = new WindowsHelloSettings(root);
			this.Peeker = new PeekerSettings(root);
			this.PeekerMap = new PeekerMapSettings(root);
			this.FoveatedPrivacy = new FoveatedPrivacySettings(root);
		}

		[Setting("True")]
		public bool Enabled
		{
			get { return Convert.ToBoolean(this.GetPropertyValue("Enabled")); }
			set { this.SetPropertyValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture), "Enabled"); }
		}

		/// <summary>
		/// Each child property is virtual with a private setter, so only the constructor fills it
		/// and a subclass may override the getter.
		/// </summary>
		public virtual WindowsHelloSettings WindowsHello { get; private set; }

		public virtual LockWindowsSettings LockWindows { get; private set; }

		public virtual BlurScreenSettings BlurScreen { get; private set; }

		public virtual PeekerSettings Peeker { get; private set; }

		public virtual PeekerMapSettings PeekerMap { get; private set; }

		public virtual FoveatedPrivacySettings FoveatedPrivacy { get; private set; }
	}
}
