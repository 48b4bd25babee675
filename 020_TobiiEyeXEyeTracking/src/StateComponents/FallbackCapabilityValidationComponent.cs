/*
 * Supplies a fallback for the gaze stream's validation status: every tracker parameter is
 * eligible, and the getter on that path reports ConfigurationStatus.Valid whatever the parameter.
 */
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public class FallbackCapabilityValidationComponent : ValueStateComponentBase
    {
        private static readonly PropertyPath GazeCapabilityValidationPath = new PropertyPath("component.tracker.capabilities.streams.gaze.validationStatus");

        public FallbackCapabilityValidationComponent(IStateManager stateManager)
        {
            Rank = 1000;
            AddValueByGetter<ConfigurationStatus>(
                GazeCapabilityValidationPath,
                _ => ConfigurationStatus.Valid,
                stateManager);
        }

        /// <summary>
        /// Eligibility has no preconditions here, so no evaluation error is ever produced.
        /// </summary>
        public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError)
        {
            evaluationError = null;
            return true;
        }
    }
}
