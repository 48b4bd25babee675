/*
 * Picks out interactors with a LowFreqHeadPositionData behavior, so the base node passes
 * timestamped head-position data only to them.
 */
using System.Linq;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core.Nodes
{
    internal class InteractorsWithLowFreqHeadPositionNode : InteractorsWithDataGatedByConditionNode<TimestampedLowFreqHeadPositionInfoData>
    {
        public InteractorsWithLowFreqHeadPositionNode(bool moreThanOneLink) : base(moreThanOneLink) { }

        /// <summary>
        /// An interactor qualifies when any behavior matches; an empty behavior list never does.
        /// </summary>
        protected override bool EvaluateInteractor(IInteractor interactor) =>
            interactor.Behaviors.Any(behavior => behavior.BehaviorType == BehaviorType.LowFreqHeadPositionData);
    }
}
