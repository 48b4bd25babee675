/*
 * Picks out interactors with a MultipleFacesData behavior, so the base node passes timestamped
 * multiple-faces data only to them.
 */
using System.Linq;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;
using Tobii.EyeX.EyeTracking;

namespace Tobii.EyeX.Core.Nodes
{
    internal class InteractorsWithMultipleFacesNode : InteractorsWithDataGatedByConditionNode<TimestampedMultipleFacesInfoData>
    {
        public InteractorsWithMultipleFacesNode(bool moreThanOneLink) : base(moreThanOneLink) { }

        /// <summary>
        /// An interactor qualifies when any behavior matches; an empty behavior list never does.
        /// </summary>
        protected override bool EvaluateInteractor(IInteractor interactor) =>
            interactor.Behaviors.Any(behavior => behavior.BehaviorType == BehaviorType.MultipleFacesData);
    }
}
