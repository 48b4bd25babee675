namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
	using Tobii.Tech.NETCommon.Displays;

	/// <summary>
	/// The screen is passed by ref, so Create may modify it.
	/// </summary>
	public interface IDimmableScreenFactory
	{
		/// <summary>
		/// Pass in ScreenInformation to new Dimmable screen
		/// </summary>
		IDimmableScreen Create(ref ScreenInformation screen);
	}
}
