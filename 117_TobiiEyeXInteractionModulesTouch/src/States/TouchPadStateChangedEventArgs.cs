/*
 * Carries one transition for StateChanged: the state left, the state entered, and a timestamp that
 * is the first finger's or 0 on reset.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.States
{
	public class TouchPadStateChangedEventArgs : EventArgs
	{
		public TouchPadStateBase OldState { get; private set; }
		public TouchPadStateBase NewState { get; private set; }
		public double Timestamp { get; private set; }

		public TouchPadStateChangedEventArgs(TouchPadStateBase oldState, TouchPadStateBase newState, double timestamp)
		{
			OldState = oldState;
			NewState = newState;
			Timestamp = timestamp;
		}
	}
}
