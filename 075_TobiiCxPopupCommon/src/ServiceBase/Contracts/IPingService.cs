using System.ServiceModel;

namespace Tobii.Cx.Popup.Common.ServiceBase.Contracts
{
    /// <summary>
    /// Tells a client whether the update server can be reached.
    /// </summary>
    [ServiceContract]
    public interface IPingService
    {
        [OperationContract]
        bool Ping();
    }
}
