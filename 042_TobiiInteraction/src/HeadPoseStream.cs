/*
 * Head-pose stream. HeadPose registers a handler receiving Timestamp, position and rotation for
 * every sample. The presence flags are not passed on, so the handler gets the vectors without
 * knowing which parts were reported.
 */
using System;
using Tobii.Interaction.Framework;

namespace Tobii.Interaction
{
    public class HeadPoseStream : DataStreamBase<HeadPoseBehavior, HeadPoseData>
    {
        public HeadPoseStream(HeadPoseBehavior headPoseBehavior, Action hasSubscribersChanged, bool enabled)
            : base(headPoseBehavior, enabled)
        {
            ((ISubscriberAwareObservable)headPoseBehavior).HasSubscribersChanged = hasSubscribersChanged;
        }

        public HeadPoseStream HeadPose(Action<double, Vector3, Vector3> action)
        {
            AddActionObserver((id, data) => action(data.Timestamp, data.HeadPosition, data.HeadRotation));
            return this;
        }
    }
}
