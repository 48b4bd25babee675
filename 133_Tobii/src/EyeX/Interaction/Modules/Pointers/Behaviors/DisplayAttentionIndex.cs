/*
 * Sentinel display indices for an invalid or ambiguous attention target.
 */
namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors {
	public static class DisplayAttentionIndex {
		public const int Invalid = -1;
		public const int Ambiguous = -2;
	}
}
