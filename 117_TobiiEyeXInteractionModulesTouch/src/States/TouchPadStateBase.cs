/*
 * Base for all touchpad states; Update returns the next state, or the same instance to stay.
 */
namespace Tobii.EyeX.Interaction.Modules.TouchPad.States
{
	public abstract class TouchPadStateBase
	{
		public abstract TouchPadStateBase Update(FingerGroup fingers);

		/// <summary>
		/// Clean means zero fingers and a first-finger state that is either zero or has bit 0x4000
		/// set.
		/// </summary>
		protected bool IsTouchPadClean(FingerGroup fingers)
		{
			if (fingers.FingersDownCount != 0)
			{
				return false;
			}

			if (!fingers.FirstFinger.FingerState.HasValue || ContainsOnly(fingers.FirstFinger.FingerState, 0x00004000))
				return true;
			return false;
		}

		/// <summary>
		/// True when every bit of flags is set in value; other bits may be set too.
		/// </summary>
		private bool ContainsOnly(int value, int flags)
		{
			return (value | flags) == value;
		}
	}
}
