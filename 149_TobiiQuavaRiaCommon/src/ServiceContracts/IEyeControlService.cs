/*
 * Defines the combined duplex WCF contract that clients talk to. It merges the subscription,
 * interaction, user profile, eye tracker, settings, licensing and keyboard contracts, and adds
 * client registration, culture and off-window mode. Calls from the server come back through
 * IEyeControlServiceCallback.
 */
namespace Tobii.QuavaRia.Common.ServiceContracts
{
    using System.Collections.ObjectModel;
    using System.ServiceModel;
    using ServiceBase;

    /// <summary>
    /// WCF requires this callback type to derive from the callback contract of every base contract
    /// that declares one.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IEyeControlServiceCallback))]
    public interface IEyeControlService : ISubscriptionService<EyeControlServiceEventId>,
        IInteractionService, IUserProfileService, IEyeTrackerService, ISettingsService, ILicensingService,
        IKeyboardService
    {
        /// <summary>
        /// Register can fail with FaultException&lt;ServiceFaultDescriptor&gt;.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFaultDescriptor))]
        void Register(int processId, string clientName, string authorizationCode);

        /// <summary>
        /// Each getter marked OperationContract is a separate remote call.
        /// </summary>
        ReadOnlyCollection<string> RegisteredClients { [OperationContract] get; }

        ReadOnlyCollection<string> PubliclyVisibleClients { [OperationContract] get; }

        [OperationContract]
        void SetOffWindowProcessingMode(bool enabled);

        string CurrentCulture { [OperationContract] get; [OperationContract] set; }
    }
}
