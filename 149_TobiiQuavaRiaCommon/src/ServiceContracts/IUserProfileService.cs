/*
 * Manages named user profiles: it lists, switches, creates, removes, reads and replaces whole
 * profiles. It also handles per-client interaction settings and a client property store, each
 * addressed by profile name. Every method, and the setter of the current profile name, declares
 * ServiceFaultDescriptor, so a failure reaches the client as
 * FaultException<ServiceFaultDescriptor>. The getters declare no fault. The matching change
 * notices are in IUserProfileServiceCallback.
 */
namespace Tobii.QuavaRia.Common.ServiceContracts
{
    using System.Collections.ObjectModel;
    using System.ServiceModel;
    using Settings;

    [ServiceContract(CallbackContract = typeof(IUserProfileServiceCallback))]
    public interface IUserProfileService
    {
        ReadOnlyCollection<string> UserProfileNames { [OperationContract] get; }

        /// <summary>
        /// Only the setter declares a typed fault, so switching profiles can report a failure while
        /// reading the name cannot.
        /// </summary>
        string CurrentUserProfileName { [OperationContract] get; [OperationContract]
        [FaultContract(typeof(ServiceFaultDescriptor))] set; }

        /// <summary>
        /// Returns the whole current UserProfile; only the name property can be set.
        /// </summary>
        UserProfile CurrentUserProfile { [OperationContract] get; }

        /// <summary>
        /// basedOnProfile names an existing profile to base the new one on; the created profile is
        /// returned.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFaultDescriptor))]
        UserProfile AddUserProfile(string userProfileName, string basedOnProfile);

        [OperationContract]
        [FaultContract(typeof(ServiceFaultDescriptor))]
        void RemoveUserProfile(string userProfileName);

        [OperationContract]
        [FaultContract(typeof(ServiceFaultDescriptor))]
        UserProfile GetUserProfile(string userProfileName);

        [OperationContract]
        [FaultContract(typeof(ServiceFaultDescriptor))]
        void UpdateUserProfile(string userProfileName, UserProfile settings);

        [OperationContract]
        [FaultContract(typeof(ServiceFaultDescriptor))]
        InteractionSettings GetClientInteractionSettings(string userProfileName, string clientName);

        [OperationContract]
        [FaultContract(typeof(ServiceFaultDescriptor))]
        void UpdateClientInteractionSettings(string userProfileName, string clientName, InteractionSettings settings);

        /// <summary>
        /// The property store for a whole profile is fetched and replaced at once; unlike
        /// GetClientInteractionSettings, no client name is given.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFaultDescriptor))]
        ClientPropertyCollection GetClientPropertyStore(string userProfileName);

        [OperationContract]
        [FaultContract(typeof(ServiceFaultDescriptor))]
        void UpdateClientPropertyStore(string userProfileName, ClientPropertyCollection properties);
    }
}
