/*
 * Base for state components that recognize a tracker by its low-level generation and model
 * strings. Each subclass supplies HardwareType and HardwareIsProperType. Eligibility for a tracker
 * param reads both strings through the state getter and passes them to that check, and the
 * hardware type is published as a value. The three low-level paths are registered as needed paths.
 * Subclasses may publish the built-in flag through IsBuiltIn, which reads the tracker's
 * integration type.
 */
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    // ReSharper disable once InconsistentNaming
    public abstract class GenericTrackerStateComponentBase : ValueStateComponentBase
    {
        protected readonly IStateGetter _stateGetter;
        protected static readonly PropertyPath IsBuiltInPropertyPath = new PropertyPath("component.tracker.physical.isBuiltIn");
        protected static readonly PropertyPath ServiceChannelPropertyPath = new PropertyPath("component.tracker.capabilities.serviceChannel");
        protected static readonly PropertyPath GazeCapabilityPropertyPath = new PropertyPath("component.tracker.capabilities.gaze");
        protected static readonly PropertyPath PresenceCapabilityPropertyPath = new PropertyPath("component.tracker.capabilities.lowPowerPresence");

        public abstract string HardwareType { get; }

        protected GenericTrackerStateComponentBase(IStateGetter stateGetter)
        {
            _stateGetter = stateGetter;
            AddNeededPath(new PropertyPath("component.tracker.lowlevel.generation"), true);
            AddNeededPath(new PropertyPath("component.tracker.lowlevel.model"), true);
            AddNeededPath(new PropertyPath("component.tracker.lowlevel.integrationType"), true);
            // The getter ignores the param and returns the subclass's constant, so every tracker
            // this component serves reports the same type.
            AddValueByGetter(new PropertyPath("component.tracker.platform.hardwareType"), _ => HardwareType);
			Rank = 2000;

        }

        public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError)
        {
            evaluationError = null;
            // Both strings are read from param-scoped paths. For example, param "3" reads
            // "{3}.component.tracker.lowlevel.generation" and
            // "{3}.component.tracker.lowlevel.model".
            return HardwareIsProperType(_stateGetter.GetStateValue<string>(GetGenerationPath(param)), _stateGetter.GetStateValue<string>(GetModelPath(param)));
        }

        protected bool IsBuiltIn(string param)
        {
            // The integration type is read from the same param-scoped low-level branch and judged
            // by IntegrationTypeHelper.
            return IntegrationTypeHelper.IsBuiltIn(GetIntegrationType(param));
        }

        protected abstract bool HardwareIsProperType(string generation, string model);

        private static PropertyPath GetGenerationPath(string param)
        {
            return new PropertyPath("{" + param + "}.component.tracker.lowlevel.generation");
        }

        private static PropertyPath GetModelPath(string param)
        {
            return new PropertyPath("{" + param + "}.component.tracker.lowlevel.model");
        }

        private static PropertyPath GetIntegrationTypePath(string param)
        {
            return new PropertyPath("{" + param + "}.component.tracker.lowlevel.integrationType");
        }

        private EyeTrackerIntegrationType GetIntegrationType(string param)
        {
            return _stateGetter.GetStateValue<EyeTrackerIntegrationType>(GetIntegrationTypePath(param));
        }
    }
}
