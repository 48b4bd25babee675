/*
 * Gates eye-info data by interactor, using the condition below to choose which interactors
 * qualify.
 */
namespace Tobii.EyeX.Core.Nodes
{
    using System.Linq;

    using Tobii.EyeX.Framework;
    using Tobii.Interaction.Framework;

    internal class RawGazeDataGateNode : InteractorsWithDataGatedByConditionNode<TimestampedEyeInfoData>
    {
        public RawGazeDataGateNode(bool moreThanOneLine) : base(moreThanOneLine)
        {
        }

        protected override bool EvaluateInteractor(IInteractor interactor)
        {
            // An interactor qualifies if any of its behaviors is a raw-gaze-data event; one with
            // no behaviors does not.
            return interactor.Behaviors.Any(behavior => behavior.BehaviorType == BehaviorType.RawGazeDataEvent);
        }
    }
}
