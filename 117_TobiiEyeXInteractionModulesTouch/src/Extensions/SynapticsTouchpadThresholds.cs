/*
 * Tests whether a finger's reported delta is longer than 0.001, so deltas of that length or less
 * count as no movement.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Extensions
{
	public static class SynapticsTouchpadThresholds
	{
		public static bool ContainsDistinguishableMovement(this FingerData e)
		{
			var v = e.Delta;
			return v.Length() > 0.001;
		}
	}
}
