/*
 * Turns each timestamped head-pose sample into one head-pose behavior and wraps that behavior in
 * an engine interaction event for an interactor. It does this by supplying the two overrides that
 * the streaming data director base uses.
 */
using System.Collections.Generic;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core.Nodes
{
    class HeadPoseDataDirector : StreamingDataDirector<TimestampedHeadInfoData>
    {
        public HeadPoseDataDirector(IInteractionEventTarget eventTarget) : base(eventTarget)
        {
        }

        protected override IList<IBehavior> CreateBehaviors(TimestampedHeadInfoData timestampedHeadInfoData)
        {
            var behavior = HeadPoseDataEventBehavior.Create(timestampedHeadInfoData.Timestamp, timestampedHeadInfoData.Data);
            return new List<IBehavior> { behavior };
        }

        protected override IInteractionEvent CreateEvent(IInteractor interactor, TimestampedHeadInfoData eventData, IList<IBehavior> behaviors)
        {
            // First takes the single behavior that CreateBehaviors builds, and an empty list would
            // make it throw.
            return EngineInteractionEvent.Create(interactor, new[] { System.Linq.Enumerable.First(behaviors) });
        }
    }
}
