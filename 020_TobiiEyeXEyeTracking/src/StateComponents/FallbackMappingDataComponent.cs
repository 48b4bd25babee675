/*
 * Supplies fallback values for the tracker profile: the validation status getter returns the
 * default ConfigurationStatus, and the mapping data getter returns null. Because eligibility
 * always succeeds, these values can be given for any parameter.
 */
using Tobii.EyeX.Common;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public class FallbackMappingDataComponent : ValueStateComponentBase
    {
        private static readonly PropertyPath UserProfileValidationStatusPath = "component.tracker.trackingSpaces.profile.validationStatus";
        private static readonly PropertyPath MappingDataPath = "component.tracker.trackingSpaces.profile.mappingData";

        public FallbackMappingDataComponent()
        {
            Rank = 1000;
            AddValueByGetter(UserProfileValidationStatusPath, param => default(ConfigurationStatus));
            AddValueByGetter<UserProfileMappingData>(MappingDataPath, param => null);
        }

        /// <summary>
        /// Accepts every parameter and reports no error, so both fallback getters stay available
        /// whatever is asked.
        /// </summary>
        public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError)
        {
            evaluationError = null;
            return true;
        }
    }
}
