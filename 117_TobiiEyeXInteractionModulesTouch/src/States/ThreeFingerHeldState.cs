/*
 * Holds a three-finger press once the down state has timed out. It stays while exactly three
 * fingers are down, goes to pristine on a clean pad, and exhausts on any other count.
 */
namespace Tobii.EyeX.Interaction.Modules.TouchPad.States
{
	/// <summary>
	///  State for when three fingers are down.
	/// </summary>
	public class ThreeFingerHeldState : TouchPadStateBase
	{
		private readonly ITouchPadStateFactory _touchPadStateFactory;

		protected ThreeFingerHeldState()
		{
		}

		public ThreeFingerHeldState(ITouchPadStateFactory touchPadStateFactory)
		{
			_touchPadStateFactory = touchPadStateFactory;
		}

		public override TouchPadStateBase Update(FingerGroup fingers)
		{
			if (IsTouchPadClean(fingers))
			{
				return _touchPadStateFactory.Create<PristineState>();
			}
			var fingerCount = fingers.FingersDownCount;
			if (fingerCount == 3)
			{
				return this;
			}
			return _touchPadStateFactory.Create<ExhaustedState>();
		}
	}
}
