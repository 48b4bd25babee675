/*
 * Gates head info data so it is requested and forwarded only while some focused or global
 * interactor has a head pose behavior.
 */
using System.Linq;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core.Nodes
{
    internal class InteractorsWithHeadPoseNode : InteractorsWithDataGatedByConditionNode<TimestampedHeadInfoData>
    {
        public InteractorsWithHeadPoseNode(bool moreThanOneLink) : base(moreThanOneLink)
        {
        }

        protected override bool EvaluateInteractor(IInteractor interactor)
        {
            return interactor.Behaviors.Any(behavior => behavior.BehaviorType == BehaviorType.HeadPose);
        }
    }
}
