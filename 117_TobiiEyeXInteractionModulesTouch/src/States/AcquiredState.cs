namespace Tobii.EyeX.Interaction.Modules.TouchPad.States
{
	/// <summary>
	///  The only permissible state for a newly created touchpad state machine (all other states must be entered
	///  using a call to <c>Update</c> on the state machine).
	/// </summary>
	public class AcquiredState : TouchPadStateBase
	{
		/// <summary>
		/// This state never leaves by itself; only the state machine's idle reset replaces it.
		/// </summary>
		public override TouchPadStateBase Update(FingerGroup fingers)
		{
			return this;
		}
	}
}
