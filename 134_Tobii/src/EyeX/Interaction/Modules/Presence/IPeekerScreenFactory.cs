/*
 * Builds an IPeekerScreen bound to a given PeekerWindowViewModel data context.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence
{
	using Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI;

	public interface IPeekerScreenFactory
	{
		IPeekerScreen Create(PeekerWindowViewModel dataContext);
	}
}
