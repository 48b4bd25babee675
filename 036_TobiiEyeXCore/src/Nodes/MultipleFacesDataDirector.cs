/*
 * Turns each timestamped multiple-faces sample into one event behavior that carries the sample's
 * timestamp and data. It then wraps that behavior with the receiving interactor as an engine
 * interaction event.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Foundation;

namespace Tobii.EyeX.Core.Nodes
{
    internal class MultipleFacesDataDirector : StreamingDataDirector<TimestampedMultipleFacesInfoData>
    {
        public MultipleFacesDataDirector(IInteractionEventTarget eventTarget) : base(eventTarget) { }

        protected override IList<IBehavior> CreateBehaviors(TimestampedMultipleFacesInfoData timestampedMultipleFacesInfoData)
        {
            var behavior = MultipleFacesDataEventBehavior.Create(timestampedMultipleFacesInfoData.Timestamp,
                timestampedMultipleFacesInfoData.Data);

            return new List<IBehavior> {behavior};
        }

        /// <summary>
        /// CreateBehaviors here returns a one-element list; only its first element is used.
        /// </summary>
        protected override IInteractionEvent CreateEvent(IInteractor interactor, TimestampedMultipleFacesInfoData eventData,
            IList<IBehavior> behaviors) => EngineInteractionEvent.Create(interactor, behaviors.First());
    }
}
