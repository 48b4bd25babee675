/*
 * One-way notices about profile state. They report which profile became current, profile changes
 * described by UserProfileChangeType, and per-client settings or property store changes within a
 * named profile. Each notice is tagged with an EyeControlServiceEventId.
 */
namespace Tobii.QuavaRia.Common.ServiceContracts
{
    using System.ServiceModel;
    using Data;
    using ServiceBase;

    [ServiceContract]
    public interface IUserProfileServiceCallback
    {
        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.UserProfileSwitched)]
        void OnUserProfileSwitched(string profileName);

        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.ProfileChanged)]
        void OnUserProfileChanged(string profileName, UserProfileChangeType changeType);

        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.ClientInteractionSettingsChanged)]
        void OnClientInteractionSettingsChanged(string profileName, string clientName);

        /// <summary>
        /// Carries a client name, although GetClientPropertyStore and UpdateClientPropertyStore
        /// take only a profile name.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.ClientPropertyStoreChanged)]
        void OnClientPropertyStoreChanged(string profileName, string clientName);

        /// <summary>
        /// Reports changes to the CurrentCulture property of IEyeControlService.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.CurrentCultureChanged)]
        void OnCurrentCultureChanged(string culture);
    }
}
