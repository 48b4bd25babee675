/*
 * Shared MEF-exported competing state provider that publishes Successful as the presence
 * validation status. It becomes eligible for a parameter only if that tracker's low-level stream
 * type ids contain Presence. The stream-id path is registered as needed in PreEvaluateEligibility,
 * and EvaluateEligibility later reads it under the same parameter root.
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
    internal class PresenceCapabilityValidationComponent : ValueStateComponentBase
    {
        /// <summary>
        /// Parameter-relative path. AddParameterRoot(param) scopes it to one tracker before each
        /// read.
        /// </summary>
        private static readonly PropertyPath TrackerStreamTypeIdsPath =
            new PropertyPath("component.tracker.lowlevel.streamTypeIds");

        private static readonly PropertyPath PresenceCapabilityValidationPath =
            new PropertyPath("component.tracker.capabilities.streams.presence.validationStatus");

        /// <summary>
        /// Stored for eligibility checks, which read live stream-id state on every evaluation.
        /// </summary>
        private readonly IStateComponentManager _stateComponentManager;

        [ImportingConstructor]
        public PresenceCapabilityValidationComponent([Import] IStateComponentManager stateComponentManager,
            [Import] IStateManager stateManager)
        {
            _stateComponentManager = stateComponentManager;

            // This component simply notifies that the validation was successful

            AddValueByGetter(PresenceCapabilityValidationPath, _ => ConfigurationStatus.Successful, stateManager);
        }

        public override bool PreEvaluateEligibility(string param)
        {
            // Adds the stream-id path to the needed paths, then defers the pre-eligibility
            // decision to the base implementation.
            AddNeededPath(TrackerStreamTypeIdsPath, true);
            return base.PreEvaluateEligibility(param);
        }

        public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError)
        {
            // Reset up front so a successful check returns no error.
            evaluationError = null;

            // Looks only for Presence among this tracker's stream ids. Other streams being present
            // does not make it eligible.
            if (_stateComponentManager
                .GetStateValue<IEnumerable<StreamTypeId>>(TrackerStreamTypeIdsPath.AddParameterRoot(param))
                .Contains(StreamTypeId.Presence))
            {
                return true;
            }

            // Failure is signalled by the error type alone, since it holds no fields.
            evaluationError = new PresenceCapabilityEvaluationError();
            return false;
        }
    }

    internal class PresenceCapabilityEvaluationError : StateComponentEvaluationError
    {
        public PresenceCapabilityEvaluationError()
        {
        }
    }
}
