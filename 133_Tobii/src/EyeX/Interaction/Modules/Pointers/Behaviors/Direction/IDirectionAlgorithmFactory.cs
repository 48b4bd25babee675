/*
 * Factory contract that builds a direction algorithm from display attention settings.
 */
namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors.Direction {
	public interface IDirectionAlgorithmFactory {
		IDirectionAlgorithm Create(DisplayAttentionSettings settings);
	}
}
