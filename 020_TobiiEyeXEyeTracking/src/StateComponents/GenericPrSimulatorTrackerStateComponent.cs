/*
 * Claims a tracker as a simulator when its lowercased generation contains the PrSimulator token
 * anywhere. It adds no values beyond the base class's hardware type.
 */
using Tobii.EyeX.Framework.States;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public class GenericPrSimulatorTrackerStateComponent : GenericTrackerStateComponentBase
    {
        public GenericPrSimulatorTrackerStateComponent(IStateGetter stateGetter) : base(stateGetter)
        {
        }

        public override string HardwareType => Tobii.EyeX.EyeTracking.StateComponents.HardwareType.Simulator;

        protected override bool HardwareIsProperType(string generation, string model)
        {
            return generation?.ToLowerInvariant().Contains(Generation.PrSimulator) ?? false;
        }
    }
}
