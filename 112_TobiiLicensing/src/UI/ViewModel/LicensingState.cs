/*
 * Names the screens a licensing view model can be in: license information or expiry, online or
 * offline activation and deactivation, and their success results.
 */
namespace Tobii.Licensing.UI.ViewModel
{
    public enum LicensingState
    {
        LicenseInformation,
        LicenseExpired,
        OnlineActivation,
        OnlineActivationWithOfflineOption,
        OfflineActivation,
        OnlineDeactivation,
        OnlineDeactivationWithOfflineOption,
        OfflineDeactivation,
        ActivationSuccessful,
        DeactivationSuccessful,
    }
}
