/*
 * Bundles one finger update for move handlers: the whole group, the device aspect ratio, and the
 * first finger read once at construction.
 */
namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
	public class TouchpadMoveEventArgs
	{
		public TouchpadMoveEventArgs(FingerGroup fingers, double deviceAspectRatio)
		{
			Fingers = fingers;
			DeviceAspectRatio = deviceAspectRatio;
			FirstFinger = fingers.FirstFinger;
		}

		public FingerGroup Fingers { get; private set; }
		public double DeviceAspectRatio { get; private set; }
		public FingerData FirstFinger { get; private set; }
	}
}
