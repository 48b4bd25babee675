/*
 * Turns each timestamped low-frequency head-position sample into one event behavior that carries
 * the sample's timestamp and data. It then wraps that behavior with the receiving interactor as an
 * engine interaction event.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Foundation;

namespace Tobii.EyeX.Core.Nodes
{
    internal class LowFreqHeadPositionDataDirector : StreamingDataDirector<TimestampedLowFreqHeadPositionInfoData>
    {
        public LowFreqHeadPositionDataDirector(IInteractionEventTarget eventTarget) : base(eventTarget) { }

        protected override IList<IBehavior> CreateBehaviors(TimestampedLowFreqHeadPositionInfoData timestampedLowFreqHeadPositionInfoData)
        {
            var behavior = LowFreqHeadPositionDataEventBehavior.Create(timestampedLowFreqHeadPositionInfoData.Timestamp,
                timestampedLowFreqHeadPositionInfoData.Data);

            return new List<IBehavior> {behavior};
        }

        /// <summary>
        /// CreateBehaviors here returns a one-element list, and only its first element is used;
        /// eventData is not read.
        /// </summary>
        protected override IInteractionEvent CreateEvent(IInteractor interactor, TimestampedLowFreqHeadPositionInfoData eventData,
            IList<IBehavior> behaviors)
                => EngineInteractionEvent.Create(interactor, behaviors.First());
    }
}
