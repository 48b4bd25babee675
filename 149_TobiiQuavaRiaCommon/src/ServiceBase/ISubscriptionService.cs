using System.ServiceModel;
using Tobii.QuavaRia.Common.ServiceContracts;

namespace Tobii.QuavaRia.Common.ServiceBase
{
    /// <summary>
    /// Generic service contract, that defines a subscription and unsubscription method, which can
    /// be used to know when something happens. E.g. this can be used when something changes on the server,
    /// e.g. calibration state, gaze data item, when the window is focused, a profile has changed etc.
    /// The actual InstanceContextMode, ConcurrencyMode and SessionMode is set based on if its a Viewer or Plugin that uses
    /// this. This is because this interface is implemented by both of them.
    /// </summary>
    /// <typeparam name="TEventEnum">The event enum type, that defines the event type, member id values are specified by the host. This enables us to for example have a single callback function in both the client and server.</typeparam>
    [ServiceContract]
    public interface ISubscriptionService<in TEventEnum>
    {
        /// <summary>
        /// Subscribe may return a ServiceFaultDescriptor fault; Unsubscribe declares none.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFaultDescriptor))]
        void Subscribe(TEventEnum eventId);

        [OperationContract]
        void Unsubscribe(TEventEnum eventId);
    }
}
