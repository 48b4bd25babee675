/*
 * Gates gaze data diagnostics the same way as the other interactor nodes, matching interactors
 * whose behavior type, compared as an int, equals GazeDataDiagnosticsBehaviorType.
 */
using System.Linq;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core.Nodes
{
    internal class InteractorsWithGazeDataDiagnosticsNode : InteractorsWithDataGatedByConditionNode<TimestampedGazeDataDiagnostics>
    {
        private const int GazeDataDiagnosticsBehaviorType = 10000002;

        public InteractorsWithGazeDataDiagnosticsNode(bool moreThanOneLine) : base(moreThanOneLine)
        { }

        protected override bool EvaluateInteractor(IInteractor interactor)
        {
            return interactor.Behaviors.Any(behavior => (int)behavior.BehaviorType == GazeDataDiagnosticsBehaviorType);
        }
    }
}
