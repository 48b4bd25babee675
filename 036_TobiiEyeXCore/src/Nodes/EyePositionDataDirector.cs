/*
 * Turns each timestamped eye position package into a single eye position data event behavior,
 * which goes to the event target the base class was given.
 */
using System.Collections.Generic;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core.Nodes
{
    internal class EyePositionDataDirector : StreamingDataDirector<TimestampedEyePositionPackage>
    {
        public EyePositionDataDirector(IInteractionEventTarget eventTarget) : base(eventTarget)
        {
        }

        protected override IList<IBehavior> CreateBehaviors(TimestampedEyePositionPackage timestampedEyePositionPackage)
        {
            var eyePositionDataEventBehavior = EyePositionDataEventBehavior.Create(timestampedEyePositionPackage);
            return new[] { eyePositionDataEventBehavior };
        }
    }
}
