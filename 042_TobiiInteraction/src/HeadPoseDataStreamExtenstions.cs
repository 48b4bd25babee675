/*
 * Returns the interactor's existing head-pose stream, or builds one around a new HeadPoseBehavior
 * and registers it. The callback handed to the stream sets the behavior's enabled flag from its
 * HasSubscribers.
 */
namespace Tobii.Interaction
{
    public static class HeadPoseDataStreamExtenstions
    {
        public static HeadPoseStream GetHeadPoseStream(this IMutableBehaviorsInteractor interactor, bool enabled = true)
        {
            var headPoseStream = interactor.GetBehavior<HeadPoseStream>();
            // When a stream already exists, the enabled argument is ignored.
            if (headPoseStream != null)
            {
                return headPoseStream;
            }

            var headPoseBehavior = new HeadPoseBehavior();

            headPoseStream = new HeadPoseStream(headPoseBehavior, () => headPoseBehavior.SetIsEnabled(((ISubscriberAwareObservable)headPoseBehavior).HasSubscribers), enabled);
            interactor.AddBehavior(headPoseStream);
            return headPoseStream;
        }
    }
}
