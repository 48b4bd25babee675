/*
 * One-way notices of settings changes, each tagged with its EyeControlServiceEventId. The client
 * notice also names which client the settings belong to.
 */
namespace Tobii.QuavaRia.Common.ServiceContracts
{
    using System.ServiceModel;
    using ServiceBase;
    using Settings;

    [ServiceContract]
    public interface ISettingsServiceCallback
    {
        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.ClientSettingsChanged)]
        void OnClientSettingsChanged(string clientName, ClientSettings settings);

        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.ServerSettingsChanged)]
        void OnServerSettingsChanged(ServerSettings settings);
    }
}
