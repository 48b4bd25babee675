/*
 * Immutable carrier for one eye-position sample. It holds left and right eye vectors in two forms,
 * a presence flag for each eye and two timestamps, all set once by the constructor because every
 * setter is private.
 */
namespace Tobii.Interaction
{
	public class EyePositionData
	{
		/// <summary>
		/// Arguments are positional: both presence flags come before the four vectors, and the two
		/// timestamps come last.
		/// </summary>
		public EyePositionData(bool hasLeftEyePosition, bool hasRightEyePosition, Vector3 leftEye, Vector3 leftEyeNormalized, Vector3 rightEye, Vector3 rightEyeNormalized, double timestamp, double engineTimestamp)
		{
			HasLeftEyePosition = hasLeftEyePosition;
			HasRightEyePosition = hasRightEyePosition;
			LeftEye = leftEye;
			LeftEyeNormalized = leftEyeNormalized;
			RightEye = rightEye;
			RightEyeNormalized = rightEyeNormalized;
			Timestamp = timestamp;
			EngineTimestamp = engineTimestamp;
		}

		public Vector3 LeftEye { get; private set; }
		public Vector3 LeftEyeNormalized { get; private set; }
		public Vector3 RightEye { get; private set; }
		public Vector3 RightEyeNormalized { get; private set; }
		public bool HasLeftEyePosition { get; private set; }
		public bool HasRightEyePosition { get; private set; }
		public double Timestamp { get; private set; }
		public double EngineTimestamp { get; private set; }
	}
}
