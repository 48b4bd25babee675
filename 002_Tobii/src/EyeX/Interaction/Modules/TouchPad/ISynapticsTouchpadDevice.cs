namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
	public interface ISynapticsTouchpadDevice : IAcquireableTouchpadDevice
	{
		/// <summary>
		/// Driver version lets callers pick behaviour that suits the installed driver.
		/// </summary>
		int TouchPadDriverVersion { get; }

		//Method for swithiching off Touch Gestures recognition by Synaptics.
		void TurnAcquireGesturesOff();

		//Method for swithiching on Touch Gestures recognition by Synaptics.
		void TurnAcquireGesturesOn();

		//Method for turning off original twoFingerTapped action.
		void TurnOffOriginalTwoFingerTapAction();

		//Method for turning on original twoFingerTapped action.
		void TurnOnOriginalTwoFingerTapAction();

		/// <summary>
		/// Gesture recognition and buttons are switched in on/off pairs; callers should restore
		/// what they turned off.
		/// </summary>
		void TurnOnGestureRecognition();

		void TurnOffGestureRecognition();

		void TurnOnButtons();

		void TurnOffButtons();
	}
}
