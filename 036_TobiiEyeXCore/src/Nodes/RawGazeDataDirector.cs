/*
 * Turns each eye-info sample into a single raw-gaze-data behavior carrying the sample's timestamp
 * and data, and wraps that behavior in an interaction event for an interactor.
 */
namespace Tobii.EyeX.Core.Nodes
{
    using System.Collections.Generic;
    using System.Linq;

    using Tobii.EyeX.Framework;
    using Tobii.EyeX.Foundation;

    internal class RawGazeDataDirector : StreamingDataDirector<TimestampedEyeInfoData>
    {
        public RawGazeDataDirector(IInteractionEventTarget eventTarget) : base(eventTarget)
        {
        }

        protected override IList<IBehavior> CreateBehaviors(TimestampedEyeInfoData timestampedEyeInfoData)
        {
            var behavior = RawGazeDataEventBehavior.Create(timestampedEyeInfoData.Timestamp, timestampedEyeInfoData.Data);
            // One behavior is created per sample; CreateEvent takes only the first.
            return new List<IBehavior> { behavior };
        }

        protected override IInteractionEvent CreateEvent(IInteractor interactor, TimestampedEyeInfoData eventData, IList<IBehavior> behaviors)
        {
            // LINQ First throws if the behaviors list is empty.
            return EngineInteractionEvent.Create(interactor, new[] { behaviors.First() });
        }
    }
}
