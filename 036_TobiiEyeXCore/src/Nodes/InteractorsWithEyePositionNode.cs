/*
 * Gates timestamped eye position packages so they are requested and forwarded only while a focused
 * or global interactor has an eye position data behavior.
 */
using System.Linq;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core.Nodes
{
    internal class InteractorsWithEyePositionNode : InteractorsWithDataGatedByConditionNode<TimestampedEyePositionPackage>
    {
        public InteractorsWithEyePositionNode(bool moreThanOneLine)
            : base(moreThanOneLine)
        { }

        protected override bool EvaluateInteractor(IInteractor interactor)
        {
            return interactor.Behaviors.Any(behavior => behavior.BehaviorType == BehaviorType.EyePositionData);
        }
    }
}
