/*
 * Maps a gesture type to the matching two-finger behavior; Pinch and Scroll map directly, and
 * every other value gives Unknown.
 */
namespace Tobii.EyeX.Interaction.Modules.TouchPad.Extensions
{
	public static class GestureTypeExtensions
	{
		public static TwoFingerBehavior ToTwoFingerBehavior(this GestureType gestureType)
		{
			switch (gestureType)
			{
				case GestureType.Pinch:
					return TwoFingerBehavior.Pinch;
				case GestureType.Scroll:
					return TwoFingerBehavior.Scroll;
				default:
					return TwoFingerBehavior.Unknown;
			}
		}
	}
}
