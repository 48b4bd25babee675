/*
 * Exposes the single-monitor mouse warp feature's settings over the shared settings root. The
 * class carries license, gaze capability and tracking status constraint attributes, and its
 * trigger setting refuses the Automatic value.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Pointers
{
	[LicenseConstraint(LicenseGuid = "91d13706-1f17-41b3-8824-df0c7ef7a345", TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
	[TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.Gaze)]
	[TrackingDeviceStatusConstraint(RequiredDeviceStatus = DeviceStatus.Tracking)]
	public class SingleMonitorMouseWarpSettings : SettingsBase, IFeatureSettings, ISettingsPart
	{
		[Setting("False", SecondaryKey = "_mouse_motionwarp_enabled")]
		public bool Enabled
		{
			get
			{
				return Convert.ToBoolean(GetPropertyValue("Enabled"));
			}
			set
			{
				SetPropertyValue(value.ToString(), "Enabled");
			}
		}

		[Setting("0.1")]
		public double GazeScreenBoundsErrorMargin
		{
			get
			{
				return double.Parse(GetPropertyValue("GazeScreenBoundsErrorMargin"), CultureInfo.InvariantCulture);
			}
		}

		[Setting("")]
		public string Shortcut
		{
			get
			{
				// The string is returned and written as is, with no parsing.
				return GetPropertyValue("Shortcut");
			}
			set
			{
				SetPropertyValue(value, "Shortcut");
			}
		}

		[Setting("False")]
		public bool ShouldPerformMouseClickOnRelease
		{
			get
			{
				return Convert.ToBoolean(GetPropertyValue("ShouldPerformMouseClickOnRelease"));
			}
			set
			{
				SetPropertyValue(value.ToString(), "ShouldPerformMouseClickOnRelease");
			}
		}

		[Setting("2")]
		public InputTrigger Trigger
		{
			get
			{
				// The stored integer is cast to InputTrigger with no range check, so a number that
				// matches no member still comes back as an enum value.
				return (InputTrigger)Convert.ToInt32(GetPropertyValue("Trigger"));
			}
			set
			{
				// Automatic is rejected before anything is written, so a throw leaves the stored
				// trigger unchanged; any other value is saved as its integer text.
				if (value == InputTrigger.Automatic)
				{
					throw new Exception("Automatic is not a valid setting for single monitor mouse warp");
				}
				SetPropertyValue(((int)value).ToString(), "Trigger");
			}
		}

		public SingleMonitorMouseWarpSettings(SettingsRoot settingsRoot) : base(settingsRoot)
		{
		}
	}
}
