/*
 * Holds the mouse clone switch, shortcut text and short-press teleport flag, stored as text
 * through the inherited accessors. Two constraint attributes apply to the class: one names
 * BetaModeSettings and one names ReleaseMaturity.Alpha, and both set FalseValue to
 * ConstraintLevel.NotAvailable.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Pointers
{
	/// <summary>
	/// Mouse Clone Settings
	/// </summary>
	[BrandingConfigConstraint(typeof(BetaModeSettings), FalseValue = ConstraintLevel.NotAvailable)]
	[ReleaseMaturityConstraint(ReleaseMaturity = ReleaseMaturity.Alpha, FalseValue = ConstraintLevel.NotAvailable)]
	public class MouseCloneSettings : SettingsBase, IFeatureSettings
	{
		#region Constructor

		public MouseCloneSettings(SettingsRoot settingsRoot): base(settingsRoot)
		{}

		#endregion

		#region Properties

		[Setting("False")]
		public bool Enabled
		{
			get { return System.Convert.ToBoolean(GetPropertyValue("Enabled")); }
			set { SetPropertyValue(value.ToString(), "Enabled"); }
		}

		[Setting("")]
		public string Shortcut
		{
			get { return GetPropertyValue("Shortcut"); }
			// The shortcut text goes to SetPropertyValue with no conversion, so its format is
			// whatever the caller passes in.
			set { SetPropertyValue(value, "Shortcut"); }
		}

		[Setting("False")]
		public bool TeleportOnShortPress
		{
			get { return System.Convert.ToBoolean(GetPropertyValue("TeleportOnShortPress")); }
			// Written as "True" or "False" by bool.ToString, which Convert.ToBoolean reads back.
			set { SetPropertyValue(value.ToString(), "TeleportOnShortPress"); }
		}

		#endregion
	}
}
