namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
	/// <summary>
	/// DimScreenFeature skips its presence notification when an undim ends by Reset.
	/// </summary>
	public enum BrightnessChangeCause
	{
		/// <summary>
		/// Animation finished "as per usual".
		/// </summary>
		Animation,

		/// <summary>
		/// Animation stopped because of a call to Reset() during animation.
		/// </summary>
		Reset
	}
}
