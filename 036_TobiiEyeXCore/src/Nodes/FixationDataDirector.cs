/*
 * Turns each timestamped fixation sample into a fixation-data behavior, tagged with the mode fixed
 * at construction, for the event target given to the base director. The behavior receives the
 * outer timestamp, the mode, the event type, the fixation's own timestamp, and the gaze X and Y.
 */
namespace Tobii.EyeX.Core.Nodes
{
    using System.Collections.Generic;
    using Tobii.EyeX.Foundation;
    using Tobii.EyeX.Framework;
    using Tobii.Interaction.Framework;

    using Tobii.Tech.NETCommon.Timing;
    using Tobii.EyeX.Common.PropertyBag;

    internal class FixationDataDirector : StreamingDataDirector<ITimestampedData<FixationData>>
    {
        private readonly FixationDataMode _mode;

        public FixationDataDirector(IInteractionEventTarget eventTarget, FixationDataMode mode)
            : base(eventTarget)
        {
            _mode = mode;
        }

        protected override IList<IBehavior> CreateBehaviors(ITimestampedData<FixationData> eventData)
        {
            var gazePoint = eventData.Data.GazePoint;

            var behavior = FixationDataEventBehavior.Create(
                eventData.Timestamp,
                _mode,
                eventData.Data.EventType,
                eventData.Data.Timestamp,
                gazePoint.X,
                gazePoint.Y);

            // Each sample yields exactly one behavior.
            return new[] {behavior};
        }
    }
}
