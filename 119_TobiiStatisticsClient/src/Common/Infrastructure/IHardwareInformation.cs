namespace Tobii.Statistics.Client.Common.Infrastructure
{
    /// <summary>
    ///     Interface for retrieving information about the hardware used by the software.
    /// </summary>
    public interface IHardwareInformation
    {
        /// <summary>
        /// Returns the detected value as text for the requested key.
        /// </summary>
        string Detect(HardwareInformationKey key);
    }
}
