/*
 * Holds the attention module's enabled flag as text in the settings root, with a license
 * constraint attribute for availability checks.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.AttentionNavigation
{
	[LicenseConstraint(LicenseGuid = "21a7c59a-6f78-41b2-9e97-7dd32607da27", TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
	public class AttentionModuleSettings : SettingsBase, IFeatureSettings, ISettingsPart
	{
		[Setting("True")]
		public bool Enabled
		{
			get
			{
				// Convert.ToBoolean throws FormatException when the stored text is neither true
				// nor false, in any letter case.
				return Convert.ToBoolean(GetPropertyValue("Enabled"));
			}
			set
			{
				SetPropertyValue(value.ToString(), "Enabled");
			}
		}

		public AttentionModuleSettings(SettingsRoot settingsRoot) : base(settingsRoot)
		{
		}
	}
}
