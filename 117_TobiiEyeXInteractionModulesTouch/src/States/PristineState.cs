/*
 * Idle state that starts gestures. It stays put until the first finger reports a nonzero state
 * with the Touch bit and at least one finger is down. It then picks the one-, two- or three-finger
 * state; four or more go straight to exhausted.
 */
namespace Tobii.EyeX.Interaction.Modules.TouchPad.States
{
	/// <summary>
	///  State used when no fingers are down.
	/// </summary>
	public class PristineState : TouchPadStateBase
	{
		private readonly ITouchPadStateFactory _touchPadStateFactory;

		protected PristineState()
		{
		}
		
		public PristineState(ITouchPadStateFactory touchPadStateFactory)
		{
			_touchPadStateFactory = touchPadStateFactory;
		}

		public override TouchPadStateBase Update(FingerGroup fingers)
		{
			var fingerCount = fingers.FingersDownCount;
			var firstFingerState = fingers.FirstFinger.FingerState;
			
			if (!firstFingerState.HasValue || fingerCount == 0)
			{
				return this;
			}
			
			// A nonzero finger state lacking the Touch bit keeps it idle whatever the count.
			if (!firstFingerState.Touch)
			{
				return this;
			}
			
			switch (fingerCount)
			{
				case 1:
					return _touchPadStateFactory.Create<OneFingerDownState>();
				case 2:
					return _touchPadStateFactory.Create<TwoFingerDownState>();
				case 3:
					return _touchPadStateFactory.Create<ThreeFingerDownState>();
				default:
					return _touchPadStateFactory.Create<ExhaustedState>();
			}
		}
	}
}
