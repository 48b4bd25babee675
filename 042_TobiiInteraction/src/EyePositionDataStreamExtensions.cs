/*
 * Returns the interactor's existing eye-position stream, or builds one around a new
 * EyePositionBehavior and registers it on the interactor.
 */
namespace Tobii.Interaction
{
	public static class EyePositionDataStreamExtensions
	{
		public static EyePositionStream GetEyePositionStream(this IMutableBehaviorsInteractor interactor, bool enabled = true)
		{
			var eyePositionStream = interactor.GetBehavior<EyePositionStream>();
			// When a stream already exists, the enabled argument is ignored.
			if (eyePositionStream != null)
			{
				return eyePositionStream;
			}

			var eyePositionBehavior = new EyePositionBehavior();
			// The stream constructor installs this lambda as the behavior's HasSubscribersChanged
			// callback. The lambda copies HasSubscribers into the behavior's enabled flag.
			eyePositionStream = new EyePositionStream(eyePositionBehavior, () => eyePositionBehavior.SetIsEnabled(((ISubscriberAwareObservable)eyePositionBehavior).HasSubscribers), enabled);
			interactor.AddBehavior(eyePositionStream);

            return eyePositionStream;
		}
	}
}
