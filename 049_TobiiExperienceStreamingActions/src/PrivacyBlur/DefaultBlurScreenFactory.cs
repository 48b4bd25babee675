/*
 * Each Create call returns a new BlurWindow; the factory keeps no reference to it.
 */
namespace Tobii.Experience.Streaming.Actions.PrivacyBlur
{
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Actions.PrivacyBlur.UI;

    public class DefaultBlurScreenFactory : IBlurScreenFactory
    {
        public IBlurScreen Create()
        {
            return new BlurWindow();
        }
    }
}
