/*
 * Two plain request-reply calls for the license manager window, with no callbacks and no declared
 * fault types.
 */
namespace Tobii.QuavaRia.Common.ServiceContracts
{
    using System.ServiceModel;

    [ServiceContract]
    public interface ILicensingService
    {
        [OperationContract]
        void ShowLicenseManager(bool showActivationKey);

        [OperationContract]
        void BringWindowToTop();
    }
}
