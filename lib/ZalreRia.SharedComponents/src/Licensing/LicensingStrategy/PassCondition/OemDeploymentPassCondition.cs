namespace ZalreRia.SharedComponents.Licensing.LicensingStrategy.PassCondition
{
    using Computer;

    /// <summary>
    /// Holds on a computer deployed by Tobii as an OEM.
    /// </summary>
    public class OemDeploymentPassCondition : PassConditionBase
    {
        public OemDeploymentPassCondition()
        {
            SetIsPass(ComputerSystemInformation.IsOemDeployment());
        }
    }
}
