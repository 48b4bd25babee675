namespace Tobii.EyeX.Framework.States.Components
{
    /// <summary>
    /// Interface for state component that provides information about the machine and its capabilities.
    /// </summary>
    public interface IMachineInfoStateComponent : ICompetingStateComponent, ICompetingStateProvider
    {
        /// <summary>
        /// Generic or known
        /// </summary>
        MachineType MachineType { get; }

        /// <summary>
        /// Getter for access to the machine model 
        /// </summary>
        Machine Machine { get; }

        /// <summary>
        /// Basic bundle manufacturer information
        /// </summary>
        BundleManufacturer BundleManufacturer { get; }
        /// <summary>
        /// Basic bundle product information
        /// </summary>
        BundleProduct BundleProduct { get; }
    }
}
