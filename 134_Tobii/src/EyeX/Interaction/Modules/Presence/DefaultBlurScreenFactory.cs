/*
 * Creates a new BlurWindow on each call; BlurManager asks for one per untracked screen.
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
