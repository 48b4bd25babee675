/*
 * Holds one-finger movement. It stays while exactly one finger is down and returns to pristine on
 * a clean pad. Any other count exhausts, including zero fingers whose state is not clean.
 */
namespace Tobii.EyeX.Interaction.Modules.TouchPad.States
{
	/// <summary>
	///  State for when one finger is moving across the touchpad.
	/// </summary>
	public class OneFingerMovingState : TouchPadStateBase
	{
		private readonly ITouchPadStateFactory _touchPadStateFactory;

		protected OneFingerMovingState()
		{
		}

		public OneFingerMovingState(ITouchPadStateFactory touchPadStateFactory)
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
			if (fingerCount == 1)
			{
				return this;
			}
			return _touchPadStateFactory.Create<ExhaustedState>();
		}
	}
}
