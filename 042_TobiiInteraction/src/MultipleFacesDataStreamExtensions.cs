/*
 * Gets the interactor's MultipleFacesStream, creating and registering one on the first call so
 * later calls reuse it.
 */
using Tobii.Interaction.Framework;

namespace Tobii.Interaction
{
    public static class MultipleFacesDataStreamExtensions
    {
        public static MultipleFacesStream GetMultipleFacesStream(this IMutableBehaviorsInteractor interactor, bool enabled = true)
        {
            #region Check for existing Behavior
            // Check for existing Behavior
            var multipleFacesDataStream = interactor.GetBehavior<MultipleFacesStream>();
            // An existing stream is returned as is, and the enabled argument is then ignored.
            if (multipleFacesDataStream != null) {
                return multipleFacesDataStream;
            }
            #endregion

            var behavior = new MultipleFacesBehavior();
            // Each time the subscriber hook fires, the behavior's enabled flag is set to whether
            // it has subscribers at that moment, which also changes its checksum.
            multipleFacesDataStream = new MultipleFacesStream(behavior, () => behavior.SetIsEnabled(((ISubscriberAwareObservable)behavior).HasSubscribers), enabled);
            interactor.AddBehavior(multipleFacesDataStream);
            return multipleFacesDataStream;
        }
    }
}
