/*
 * Exposes the interaction mode and the Windows control switch as properties that clients can read
 * and set remotely. Changes are reported through IInteractionServiceCallback.
 */
namespace Tobii.QuavaRia.Common.ServiceContracts
{
    using System.ServiceModel;
    using Data;

    [ServiceContract(CallbackContract = typeof(IInteractionServiceCallback))]
    public interface IInteractionService
    {
        InteractionMode InteractionMode { [OperationContract] get; [OperationContract] set; }

        bool IsWindowsControlEnabled { [OperationContract] get; [OperationContract] set; }
    }
}
