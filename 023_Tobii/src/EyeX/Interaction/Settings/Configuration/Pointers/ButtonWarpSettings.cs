/*
 * Holds the button warp switch, its shortcut text and the click-on-release flag, each kept as text
 * under its own property name through the inherited accessors.
 */
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Pointers
{
	/// <summary>
	/// Button Warp Settings
	/// </summary>
	public class ButtonWarpSettings : SettingsBase, IFeatureSettings
	{
		#region Constructor

		public ButtonWarpSettings(SettingsRoot settingsRoot): base(settingsRoot)
		{}

		#endregion

		#region Properties

		[Setting("False")]
		public bool Enabled
		{
			get { return System.Convert.ToBoolean(GetPropertyValue("Enabled")); }
			// bool.ToString writes "True" or "False", which Convert.ToBoolean in the getter reads
			// back without regard to case; any other stored text throws FormatException.
			set { SetPropertyValue(value.ToString(), "Enabled"); }
		}

		[Setting("")]
		public string Shortcut
		{
			get { return GetPropertyValue("Shortcut"); }
			set { SetPropertyValue(value, "Shortcut"); }
		}

		[Setting("False")]
		public bool ShouldPerformMouseClickOnRelease
		{
			get
			{
				return System.Convert.ToBoolean(GetPropertyValue("ShouldPerformMouseClickOnRelease"));
			}
			set
			{
				SetPropertyValue(value.ToString(), "ShouldPerformMouseClickOnRelease");
			}
		}

		#endregion
	}
}
