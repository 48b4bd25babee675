/*
 * Machine-info provider with fixed values: a Moonshot GameBundle2012 bundle marked as a laptop
 * machine type and a desktop system type. Manufacturer and model are read through
 * GetManagementInfo when the component is constructed.
 */
namespace Tobii.EyeX.Components.Moonshot {
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using Framework.States;
    using Framework.States.Components;

    [Export(typeof(ICompetingStateProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MoonshotMachineInfoStateComponent : MachineInfoStateComponent {
        public MoonshotMachineInfoStateComponent() {
            // An empty list means this provider depends on no other state paths.
            NeedsPaths = new List<PropertyPath>(0);
            Rank = 2010;
            MachineType = MachineType.Laptop;
            Machine = new Machine {
                                      Manufacturer = this.GetManagementInfo("Manufacturer"),
                                      Model = this.GetManagementInfo("Model"),
                                  };
            BundleManufacturer = BundleManufacturer.Moonshot;
            BundleProduct = BundleProduct.GameBundle2012;
            SystemType = SystemType.Desktop;
        }

        /// <summary>
        /// It accepts every param and never reports a detailed error.
        /// </summary>
        public override bool EvaluateEligibility(string param,
                                                 out IStateComponentEvaluationError detailedError) {
            detailedError = null;
            return true;
        }
    }
}
