/*
 * Reads per-client and server-wide settings objects and replaces them whole. The matching change
 * notices are declared in ISettingsServiceCallback.
 */
namespace Tobii.QuavaRia.Common.ServiceContracts
{
    using System.ServiceModel;
    using Settings;

    [ServiceContract(CallbackContract = typeof(ISettingsServiceCallback))]
    public interface ISettingsService
    {
        [OperationContract]
        ClientSettings GetClientSettings(string clientName);

        /// <summary>
        /// The settings are keyed by clientName, and a complete ClientSettings object is sent
        /// rather than a partial change.
        /// </summary>
        [OperationContract]
        void UpdateClientSettings(string clientName, ClientSettings settings);

        [OperationContract]
        ServerSettings GetServerSettings();

        [OperationContract]
        void UpdateServerSettings(ServerSettings settings);
    }
}
