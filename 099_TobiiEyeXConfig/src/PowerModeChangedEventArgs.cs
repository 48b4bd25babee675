using System;

namespace Tobii.EyeX.Config
{
	/// <summary>
	/// Event arguments received when receiving a windows power mode changed event.
	/// </summary>
	public class PowerModeChangedEventArgs : EventArgs
	{
		/// <summary>
		/// The Windows Power Mode.
		/// </summary>
		public PowerModes Mode;
	}
}
