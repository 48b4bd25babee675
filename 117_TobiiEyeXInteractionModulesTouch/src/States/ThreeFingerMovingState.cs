/*
 * Holds the three-finger and two-finger movement states, which share one shape. Each stays while
 * its own finger count holds, returns to pristine on a clean pad, and exhausts otherwise. Neither
 * tracks time or position, so leaving the count for a single update ends the movement.
 */
namespace Tobii.EyeX.Interaction.Modules.TouchPad.States
{
	/// <summary>
	///  State for when three fingers are moving across the touchpad.
	/// </summary>
	public class ThreeFingerMovingState : TouchPadStateBase
	{
		private readonly ITouchPadStateFactory _touchPadStateFactory;

		protected ThreeFingerMovingState()
		{
		}

		public ThreeFingerMovingState(ITouchPadStateFactory touchPadStateFactory)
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
	
	/// <summary>
	///  State for when two fingers are moving across the touchpad.
	/// </summary>
	public class TwoFingerMovingState : TouchPadStateBase
	{
		private readonly ITouchPadStateFactory _touchPadStateFactory;

		protected TwoFingerMovingState()
		{
		}

		public TwoFingerMovingState(ITouchPadStateFactory touchPadStateFactory)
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
			// Entered when the first of two fingers reports Moving. A third finger here exhausts
			// rather than starting a three-finger gesture.
			if (fingerCount == 2)
			{
				return this;
			}
			return _touchPadStateFactory.Create<ExhaustedState>();
		}
	}
}
