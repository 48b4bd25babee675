/*
 * Lazily creates, registers and returns one low-frequency head-pose stream per interactor, and
 * wires subscriber changes to the behavior's enabled flag.
 */
namespace Tobii.Interaction
{
	public static class LowFreqHeadPoseDataStreamExtenstions
    {
		public static LowFreqHeadPoseStream GetLowFreqHeadPoseStream(
			this IMutableBehaviorsInteractor interactor, bool enabled = true)
		{
			var extensions =
				interactor.GetBehavior<LowFreqHeadPoseStream>();
			// An existing stream is returned as is, so enabled applies only when the stream is
			// first created.
			if (extensions != null)
				return extensions;

			LowFreqHeadPoseBehavior innerBehavior = new LowFreqHeadPoseBehavior();
			extensions = new LowFreqHeadPoseStream(innerBehavior, () => {
					innerBehavior.SetIsEnabled(((ISubscriberAwareObservable)innerBehavior).HasSubscribers);
			}, enabled);
			interactor.AddBehavior(extensions);

			return extensions;
		}
	}
}
