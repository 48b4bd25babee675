/*
 * Picks out interactors with a LowFreqHeadRotationData behavior, so the base node passes
 * timestamped head-rotation data only to them.
 */
using System.Linq;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core.Nodes
{
    internal class InteractorsWithLowFreqHeadRotationNode : InteractorsWithDataGatedByConditionNode<TimestampedLowFreqHeadRotationInfoData>
    {
        public InteractorsWithLowFreqHeadRotationNode(bool moreThanOneLink) : base(moreThanOneLink) { }

        /// <summary>
        /// An interactor qualifies when any behavior matches; an empty behavior list never does.
        /// </summary>
        protected override bool EvaluateInteractor(IInteractor interactor) =>
            interactor.Behaviors.Any(behavior => behavior.BehaviorType == BehaviorType.LowFreqHeadRotationData);
    }
}
