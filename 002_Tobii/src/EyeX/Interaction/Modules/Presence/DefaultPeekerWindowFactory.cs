/*
 * Factory that creates a new PeekerWindow bound to the given view model, so the window shows the
 * shared popup status.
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
