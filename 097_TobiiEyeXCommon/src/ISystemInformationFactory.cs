namespace Tobii.EyeX.Common
{
    /// <summary>
    /// Factory to create System Information
    /// </summary>
    public interface ISystemInformationFactory
    {
        /// <summary>
        /// Creates the system information
        /// </summary>
        /// <returns>The system information.</returns>
        ISystemInformation CreateSystemInformation();
    }
}
