/*
 * Exposes a single read-only flag telling whether a behavior is enabled.
 */
namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
	public interface IBehaviorActivator
	{
		bool IsEnabled { get; }
	}
}
