/*
 * Selects which head direction algorithm display attention uses.
 */
namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors {
	public enum DisplayAttentionAlgorithm {
		FixedAngle,
		DynamicAngle,
		RayCast
	}
}
