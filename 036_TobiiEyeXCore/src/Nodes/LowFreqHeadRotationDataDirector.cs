/*
 * Turns each timestamped low-frequency head-rotation sample into one event behavior that carries
 * the sample's timestamp and data. It then wraps that behavior with the receiving interactor as an
 * engine interaction event.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Foundation;

namespace Tobii.EyeX.Core.Nodes
{
    internal class LowFreqHeadRotationDataDirector : StreamingDataDirector<TimestampedLowFreqHeadRotationInfoData>
    {
        public LowFreqHeadRotationDataDirector(IInteractionEventTarget eventTarget) : base(eventTarget) {}

        protected override IList<IBehavior> CreateBehaviors(TimestampedLowFreqHeadRotationInfoData timestampedLowFreqHeadRotationInfoData)
        {
            var behavior = LowFreqHeadRotationDataEventBehavior.Create(timestampedLowFreqHeadRotationInfoData.Timestamp,
                timestampedLowFreqHeadRotationInfoData.Data);

            return new List<IBehavior> {behavior};
        }

        /// <summary>
        /// CreateBehaviors here returns a one-element list, and only its first element is used;
        /// eventData is not read.
        /// </summary>
        protected override IInteractionEvent CreateEvent(IInteractor interactor, TimestampedLowFreqHeadRotationInfoData eventData,
            IList<IBehavior> behaviors)
            => EngineInteractionEvent.Create(interactor, behaviors.First());
    }
}
