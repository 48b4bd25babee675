using Tobii.EyeX.Framework.States;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    /// <summary>
    /// Provides type, integration and service channel values on the presence of the generic eye tracking simulator.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public class GenericEtSimulatorTrackerStateComponent : GenericTrackerStateComponentBase
    {
        public GenericEtSimulatorTrackerStateComponent(IStateGetter stateGetter) : base(stateGetter)
        {
        }

        /// <summary>
        /// Both simulator components report the same hardware type, so a consumer cannot tell them
        /// apart by this value.
        /// </summary>
        public override string HardwareType => Tobii.EyeX.EyeTracking.StateComponents.HardwareType.Simulator;

        protected override bool HardwareIsProperType(string generation, string model)
        {
            // Matches on the model, not the generation, ignoring case. A null model is never
            // eligible.
            return model?.ToLowerInvariant().Contains(Generation.EtSimulator) ?? false;
        }
    }
}
