/*
 * Factory that creates a new BlurWindow on each call, for BlurManager's plain blur screens.
 */
using Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class DefaultBlurScreenFactory : IBlurScreenFactory
    {
        public IBlurScreen Create()
        {
            return new BlurWindow();
        }
    }
}
