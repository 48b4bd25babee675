/*
 * Marks head-pose data as coming from the low-frequency stream, adding nothing to HeadPoseData
 * beyond its own type.
 */
namespace Tobii.Interaction {
	public class LowFreqHeadPoseData : HeadPoseData
	{
		public LowFreqHeadPoseData(bool hasHeadPosition, Vector3 headPosition, HeadPoseHasRotation hasRotation, Vector3 headRotation, double timestamp, double engineTimestamp) 
		: base(hasHeadPosition, headPosition, hasRotation, headRotation, timestamp, engineTimestamp)
		{
		}
	}
}
