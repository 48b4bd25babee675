using System.ServiceModel;

namespace Tobii.Cx.Popup.Common.ServiceBase.Contracts
{
    /// <summary>
    /// Registers the device's user.
    /// </summary>
    [ServiceContract]
    public interface IUserRegistrationService
    {
        /// <summary>
        /// Adds or updates the user and returns the user's id, 0 when it was not stored.
        /// </summary>
        [OperationContract]
        long UpdateVipUser(UserInfo userInfo);
    }
}
