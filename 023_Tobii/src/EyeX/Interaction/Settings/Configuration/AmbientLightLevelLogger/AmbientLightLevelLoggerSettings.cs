/*
 * Exposes the ambient light level logger's enabled flag, kept as text in the shared settings root,
 * and marks the class with constraint attributes.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.AmbientLightLevelLogger
{
	/// <summary>
	/// Once this type is registered with the availability controller, these attributes become its
	/// constraints. The license constraint maps TrueValue to Disabled, the reverse of the battery
	/// saver constraint.
	/// </summary>
	[TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.AmbientLightLevel)]
	[BatterySaverConstraint(BatterySaverStatus = BatterySaverStatus.Off, TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.Disabled)]
	[LicenseConstraint(LicenseGuid = "1707edf3-bc71-4210-a9b8-2c547a36e5f3", TrueValue = AvailabilityControl.ConstraintLevel.Disabled, FalseValue = AvailabilityControl.ConstraintLevel.Enabled)]
	public class AmbientLightLevelLoggerSettings : SettingsBase, IModuleSettings, ISettingsPart
	{
		[Setting("True")]
		public virtual bool Enabled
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

		public AmbientLightLevelLoggerSettings(SettingsRoot root) : base(root)
		{
		}
	}
}
