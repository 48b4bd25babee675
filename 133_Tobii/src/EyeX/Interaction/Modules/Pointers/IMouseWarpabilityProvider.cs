namespace Tobii.EyeX.Interaction.Modules.Pointers
{
	/// <summary>
	/// Provides knowledge about if the mouse/cursor is currently allowed to be warped.
	/// </summary>
	public interface IMouseWarpabilityProvider
	{
		/// <inheritdoc cref="IMouseWarpabilityProvider" />
		bool IsMouseWarpable();
	}
}
