/*
 * Horizontal placement of a screen region: left, middle, right or center.
 */
namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors {
	public enum RegionPosition {
		Left,
		Mid,
		Right,
		Center,
	}
}
