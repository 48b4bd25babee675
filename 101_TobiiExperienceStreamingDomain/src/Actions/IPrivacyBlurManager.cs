/*
 * A blur manager that also takes explicit privacy blur and unblur requests.
 */
namespace Tobii.Experience.Streaming.Domain.Actions
{
    public interface IPrivacyBlurManager : IBlurManager
    {
        void RequestPrivacyScreenBlur();
        void RequestPrivacyScreenUnblur();
    }
}
