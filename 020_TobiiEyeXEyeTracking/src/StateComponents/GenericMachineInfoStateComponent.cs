/*
 * Machine-info provider for a personal computer, ranked above the default of 1000. Its
 * manufacturer and model come from GetManagementInfo once, at construction, and it declares no
 * needed paths.
 */
using System.Collections.Generic;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public class GenericMachineInfoStateComponent : MachineInfoStateComponent
    {
        public GenericMachineInfoStateComponent()
        {
            NeedsPaths = new List<PropertyPath>(0);
            Rank = 2000; // Provide a rank that is higher than the component it overrides. Default rank is 1000.
            MachineType = MachineType.PersonalComputer;
            Machine = new Machine
            {
                Manufacturer = this.GetManagementInfo("Manufacturer"),
                Model = this.GetManagementInfo("Model"),
            };
            BundleManufacturer = BundleManufacturer.Default;
            BundleProduct = BundleProduct.Default;
        }

        public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError)
        {
            evaluationError = null;
            // Eligible when at least one of model or manufacturer is non-empty. With both empty,
            // this component declines for every param.
            return !(string.IsNullOrEmpty(Machine.Model) && string.IsNullOrEmpty(Machine.Manufacturer));
        }
    }
}
