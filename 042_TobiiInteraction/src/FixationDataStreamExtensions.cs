/*
 * Returns the interactor's existing fixation stream, or builds one around a new
 * FixationDataBehavior in the requested mode (Sensitive by default) and registers it.
 */
namespace Tobii.Interaction
{
	public static class FixationDataStreamExtensions
	{
		public static FixationDataStream GetFixationDataStream(this IMutableBehaviorsInteractor interactor, Framework.FixationDataMode mode = Framework.FixationDataMode.Sensitive, bool enabled = true)
		{
			var fixationStream = interactor.GetBehavior<FixationDataStream>();
			// When a stream already exists, mode and enabled are ignored. A second call asking for
			// a different mode still gets the first stream and its mode.
			if (fixationStream != null)
			{
				return fixationStream;
			}

			var fixationDataBehavior = new FixationDataBehavior(mode);
			fixationStream = new FixationDataStream(fixationDataBehavior, () => fixationDataBehavior.SetIsEnabled(((ISubscriberAwareObservable)fixationDataBehavior).HasSubscribers), enabled);
			interactor.AddBehavior(fixationStream);
			return fixationStream;
		}
	}
}
