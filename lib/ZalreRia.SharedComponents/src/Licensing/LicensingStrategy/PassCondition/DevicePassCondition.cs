namespace ZalreRia.SharedComponents.Licensing.LicensingStrategy.PassCondition
{
    using Computer;

    /// <summary>
    /// Holds on the given Tobii device.
    /// </summary>
    public class DevicePassCondition : PassConditionBase
    {
        public DevicePassCondition(DeviceType deviceType)
        {
            SetIsPass(ComputerSystemInformation.Is(deviceType));
        }
    }
}
