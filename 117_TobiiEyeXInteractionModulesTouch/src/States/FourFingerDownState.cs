/*
 * Holds the four-finger state. It returns to pristine on a clean pad and drops to exhausted as
 * soon as fewer than four fingers are down. Otherwise it stays, even with more than four.
 */
namespace Tobii.EyeX.Interaction.Modules.TouchPad.States
{
	/// <summary>
	///  State used when four fingers are down.
	/// </summary>
	public class FourFingerDownState : TouchPadStateBase
	{
		private readonly ITouchPadStateFactory _touchPadStateFactory;

		protected FourFingerDownState()
		{
		}
		
		public FourFingerDownState(ITouchPadStateFactory touchPadStateFactory)
		{
			_touchPadStateFactory = touchPadStateFactory;
		}

		public override TouchPadStateBase Update(FingerGroup fingers)
		{
			if (IsTouchPadClean(fingers))
			{
				return _touchPadStateFactory.Create<PristineState>();
			}
			if (fingers.FingersDownCount < 4)
			{
				return _touchPadStateFactory.Create<ExhaustedState>();
			}
			return this;
		}
	}
}
