/*
 * Creates a PeekerWindow bound to the given view model, so its popup shows the status that
 * BlurManager sets.
 */
using Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class DefaultPeekerWindowFactory : IPeekerScreenFactory
    {
        public IPeekerScreen Create(PeekerWindowViewModel dataContext)
        {
            return new PeekerWindow { DataContext = dataContext };
        }
    }
}
