using Tobii.Cx.Popup.Common.ServiceBase.Contracts;

namespace Tobii.Cx.Popup.Common.ServiceBase
{
    public class UserRegistrationServiceClient : ServiceClientBase<IUserRegistrationService>, IUserRegistrationService
    {
        public long UpdateVipUser(UserInfo userInfo)
        {
            return Channel.UpdateVipUser(userInfo);
        }
    }
}
