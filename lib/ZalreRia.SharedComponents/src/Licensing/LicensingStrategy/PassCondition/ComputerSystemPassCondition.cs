namespace ZalreRia.SharedComponents.Licensing.LicensingStrategy.PassCondition
{
    using System.Linq;
    using Computer;

    /// <summary>
    /// Holds on a computer of one of the given kinds.
    /// </summary>
    public class ComputerSystemPassCondition : PassConditionBase
    {
        public ComputerSystemPassCondition(params ComputerSystem[] computerSystems)
        {
            SetIsPass(computerSystems.Any(ComputerSystemInformation.Is));
        }
    }
}
