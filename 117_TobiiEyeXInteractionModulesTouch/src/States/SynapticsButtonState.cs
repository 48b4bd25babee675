/*
 * Wraps a raw button bit field; any set bit among the low 26 counts as a pressed button.
 */
namespace Tobii.EyeX.Interaction.Modules.TouchPad.States
{
	public struct SynapticsButtonState
	{
		private readonly int _buttonState;

		public SynapticsButtonState(int buttonState)
		{
			_buttonState = buttonState;
		}

		public bool HasValue { get { return _buttonState != 0; } }

		public bool IsAnyButtonPressed
		{
			get
			{
				return ((_buttonState & 0x03FFFFFF) != 0);
			}
		}
	}
}
