using Tobii.Cx.Popup.Common.ServiceBase.Contracts;

namespace Tobii.Cx.Popup.Common.ServiceBase
{
    public class PingServiceClient : ServiceClientBase<IPingService>, IPingService
    {
        public bool Ping()
        {
            return Channel.Ping();
        }
    }
}
