/*
 * Exposes the low-frequency head-pose behavior as a data stream and lets callers subscribe with a
 * plain timestamp, position and rotation callback.
 */
using System;

namespace Tobii.Interaction
{
	public class LowFreqHeadPoseStream : DataStreamBase<LowFreqHeadPoseBehavior, LowFreqHeadPoseData>
	{
		public LowFreqHeadPoseStream(LowFreqHeadPoseBehavior lowFreqHeadPoseBehavior, Action hasSubscribedChanged, bool enabled)
			:base(lowFreqHeadPoseBehavior, enabled)
		{
			((ISubscriberAwareObservable)lowFreqHeadPoseBehavior).HasSubscribersChanged = hasSubscribedChanged;
		}

		public LowFreqHeadPoseStream LowFreqHeadPose(Action<double, Vector3, Vector3> action)
		{
			AddActionObserver((id, data) => {
				// Only these three fields reach the action; the engine timestamp and presence
				// flags are dropped.
				action(data.Timestamp, data.HeadPosition, data.HeadRotation);
			}, null);
			return this;
		}
	}
}
