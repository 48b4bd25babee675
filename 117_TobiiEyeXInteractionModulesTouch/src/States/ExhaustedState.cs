namespace Tobii.EyeX.Interaction.Modules.TouchPad.States
{
	/// <summary>
	///  State to check until all fingers are released..
	/// </summary>
	public class ExhaustedState : TouchPadStateBase
	{
		private readonly ITouchPadStateFactory _touchPadStateFactory;

		protected ExhaustedState()
		{
		}
		
		public ExhaustedState(ITouchPadStateFactory touchPadStateFactory)
		{
			_touchPadStateFactory = touchPadStateFactory;
		}

		/// <summary>
		/// Gestures are ignored until no finger is down, so lifting only part of a gesture never
		/// starts a new one.
		/// </summary>
		public override TouchPadStateBase Update(FingerGroup fingers)
		{
			if (IsTouchPadClean(fingers))
			{
				return _touchPadStateFactory.Create<PristineState>();
			}
			return this; // Stay exhausted
		}
	}
}
