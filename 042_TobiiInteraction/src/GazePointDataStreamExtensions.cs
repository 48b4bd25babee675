/*
 * Returns the interactor's existing gaze-point stream, or builds one around a new
 * GazePointDataBehavior in the requested mode (LightlyFiltered by default) and registers it. The
 * new behavior's enabled flag is then driven by whether it has subscribers.
 */
namespace Tobii.Interaction
{
    public static class GazePointDataStreamExtensions
    {
        public static GazePointDataStream GetGazePointDataStream(this IMutableBehaviorsInteractor interactor, Framework.GazePointDataMode mode = Framework.GazePointDataMode.LightlyFiltered, bool enabled = true)
        {
            var gazePointStream = interactor.GetBehavior<GazePointDataStream>();
            // When a stream already exists, mode and enabled are ignored, so the first caller's
            // mode wins.
            if (gazePointStream != null)
            {
                return gazePointStream;
            }

            var gazePointDataBehavior = new GazePointDataBehavior(mode);
            gazePointStream = new GazePointDataStream(gazePointDataBehavior, () => gazePointDataBehavior.SetIsEnabled(((ISubscriberAwareObservable)gazePointDataBehavior).HasSubscribers), enabled);
            interactor.AddBehavior(gazePointStream);
            return gazePointStream;
        }
    }
}
