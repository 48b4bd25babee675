/*
 * Shared MEF-exported competing state provider that publishes Successful as the head pose
 * validation status. It is eligible for a parameter only when that tracker's low-level stream type
 * ids include HeadPose. PreEvaluateEligibility registers the stream-id path as needed, and
 * EvaluateEligibility then reads that path for the same parameter.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ICompetingStateProvider))]
    internal class HeadPoseCapabilityValidationComponent : ValueStateComponentBase
    {
        /// <summary>
        /// Read per tracker by rooting it under the evaluated parameter with AddParameterRoot.
        /// </summary>
        private static readonly PropertyPath TrackerStreamTypeIdsPath =
            new PropertyPath("component.tracker.lowlevel.streamTypeIds");

        private static readonly PropertyPath HeadPoseCapabilityValidationPath =
            new PropertyPath("component.tracker.capabilities.streams.headpose.validationStatus");

        /// <summary>
        /// Kept so that EvaluateEligibility can query stream ids at evaluation time rather than at
        /// construction.
        /// </summary>
        private readonly IStateComponentManager _stateComponentManager;

        [ImportingConstructor]
        public HeadPoseCapabilityValidationComponent([Import] IStateComponentManager stateComponentManager,
            [Import] IStateManager stateManager)
        {
            _stateComponentManager = stateComponentManager;

            // This component simply notifies that the validation was successful

            AddValueByGetter(HeadPoseCapabilityValidationPath, _ => ConfigurationStatus.Successful, stateManager);
        }

        public override bool PreEvaluateEligibility(string param)
        {
            // Declares the stream-id path as a dependency before the base class decides
            // pre-eligibility.
            AddNeededPath(TrackerStreamTypeIdsPath, true);
            return base.PreEvaluateEligibility(param);
        }

        public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError)
        {
            // Stays null on success. Callers inspect it only when the result is false.
            evaluationError = null;

            // Checks membership in the stream-id list for this parameter only, so each tracker is
            // judged by its own streams.
            if (_stateComponentManager
                .GetStateValue<IEnumerable<StreamTypeId>>(TrackerStreamTypeIdsPath.AddParameterRoot(param))
                .Contains(StreamTypeId.HeadPose))
            {
                return true;
            }

            // Carries no data. Its type alone tells callers that head pose streaming was missing.
            evaluationError = new HeadPoseCapabilityEvaluationError();
            return false;
        }
    }

    internal class HeadPoseCapabilityEvaluationError : StateComponentEvaluationError
    {
        public HeadPoseCapabilityEvaluationError()
        {
        }
    }
}
