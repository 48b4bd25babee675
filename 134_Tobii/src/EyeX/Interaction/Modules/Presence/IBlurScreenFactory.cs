/*
 * Factory producing IBlurScreen instances without any construction arguments.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence
{
	public interface IBlurScreenFactory
	{
		IBlurScreen Create();
	}
}
