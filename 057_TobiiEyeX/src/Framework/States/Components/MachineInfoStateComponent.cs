/*
 * Publishes a description of the host machine (machine type, manufacturer and model, bundle maker
 * and product, system type) as state under one fixed property path. Subclasses fill the protected
 * setters and decide eligibility. The fallback subclass fills generic desktop values and always
 * accepts. GetState converts the whole component into a property bag on each call, so it reports
 * the property values at the moment it is called. The extension method reads one named property of
 * the first Win32_ComputerSystem instance through WMI, and returns null if WMI raises a management
 * error.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.Framework.States.Components
{
    public abstract class MachineInfoStateComponent : IMachineInfoStateComponent
    {
        /// <summary>
        /// Shared by every instance. GetState ignores its argument and always reports under this
        /// path.
        /// </summary>
        private static readonly PropertyPath _providesPath = new PropertyPath("component.machineInfo");
        private static readonly List<PropertyPath> _providesPaths = new List<PropertyPath>{_providesPath};

        public abstract bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError);

        /// <summary>
        /// Activate and DeActivate only flip IsActive and return its new value, so Activate always
        /// returns true and DeActivate always returns false.
        /// </summary>
        public bool Activate(string param)
        {
            IsActive = true;
            return IsActive;
        }

        public bool DeActivate(string param)
        {
            IsActive = false;
            return IsActive;
        }

        public bool IsActive { get; private set; }

        public MachineType MachineType { get; protected set; }
        public Machine Machine { get; protected set; }
        public BundleManufacturer BundleManufacturer { get; protected set; }
        public BundleProduct BundleProduct { get; protected set; }
        public SystemType SystemType { get; protected set; }

        public IEnumerable<PropertyPath> NeedsPaths { get; protected set; }

        public int Rank { get; protected set; }

        /// <summary>
        /// The base class answers false here and in NeedsReEvaluation. Only this one can be
        /// overridden, because NeedsReEvaluation is not virtual.
        /// </summary>
        public virtual bool PreEvaluateEligibility(string param)
        {
            return false;
        }

        public bool NeedsReEvaluation(string param)
        {
            return false;
        }

        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            // The result is already completed. The value is the component itself converted by
            // ToPropertyBag, not the state at pathToState.
            return Task.FromResult((IStateBag)StateBag.CreateForValue(_providesPath, this.ToPropertyBag()));
        }

        public IEnumerable<PropertyPath> ProvidesPaths => _providesPaths;
    }


    public class FallbackMachineInfoStateComponent : MachineInfoStateComponent
    {
        public FallbackMachineInfoStateComponent()
        {
            // The needs list is empty, so this component depends on no other state.
            NeedsPaths = new List<PropertyPath>(0);
            Rank = 1000;

            MachineType = MachineType.Generic;
            Machine = new Machine();
            BundleManufacturer = BundleManufacturer.Generic;
            BundleProduct = BundleProduct.Generic;
            SystemType = SystemType.Desktop;
        }

        /// <summary>
        /// Always eligible and never reports an error.
        /// </summary>
        public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError)
        {
            evaluationError = null;
            return true;
        }
    }

    public class Machine
    {
        public Machine()
        {
            // Every property starts as an empty string rather than null. The setters are public,
            // so null can still be assigned later.
            Manufacturer = string.Empty;
            Model = string.Empty;
            ModelRange = string.Empty;
        }

        /// <summary>
        ///	The system supplier.
        /// Windows: Win32_ComputerSystem.Manufacturer
        /// WMI Class:		WMI_ComputerSystem
        /// </summary>

        public string Manufacturer { get; set; }

        /// <summary>
        ///The product name given by the system supplier.
        /// Windows: Win32_ComputerSystem.Model
        /// WMI Class: WMI_ComputerSystem
        /// </summary>

        public string Model { get; set; }

        /// <summary>
        /// An assigned model range. For future proofing. E.g. PC Eyes. 
        /// </summary>
        public string ModelRange { get; set; }
    }

    public static class MachineInfoStateComponentExtensions
    {
        public static string GetManagementInfo(this IMachineInfoStateComponent component, string key)
        {
            
            try
            {
                // Both the WMI class and its instance collection are disposed when the return
                // value has been built.
                using (var managementObjectSearcher = new ManagementClass("Win32_ComputerSystem"))
                using (var instances = managementObjectSearcher.GetInstances())
                {
                    // Reads the key from the first instance only. The result is null when there
                    // are no instances or the value is null. An unknown key makes the indexer
                    // throw ManagementException, which ends in the catch below. Other exception
                    // types are not caught.
                    return instances
                        .OfType<ManagementBaseObject>()
                        .Select(o => o[key]?.ToString())
                        .FirstOrDefault();
                }
            }
            catch (ManagementException)
            {
                return null;
            }
        }
    }
}
