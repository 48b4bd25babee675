/*
 * Gathers every callback contract the server can invoke on an IEyeControlService client, and adds
 * one-way notices for shutdown and for changes to the client list.
 */
namespace Tobii.QuavaRia.Common.ServiceContracts
{
    using System.ServiceModel;
    using ServiceBase;

    [ServiceContract]
    public interface IEyeControlServiceCallback :
        IInteractionServiceCallback, IEyeTrackerServiceCallback, IUserProfileServiceCallback, ISettingsServiceCallback
    {
        /// <summary>
        /// One-way, so the server does not wait for the client to handle it.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.ServerIsShuttingDown)]
        void OnServerIsShuttingDown();

        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.RegisteredClientsChanged)]
        void OnRegisteredClientsChanged();
    }
}
