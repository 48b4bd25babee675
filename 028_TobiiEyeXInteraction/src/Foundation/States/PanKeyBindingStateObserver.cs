/*
 * Watches the engine's pan key binding state as a string, and the base observer does all the work.
 */
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.Interaction;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    public class PanKeyBindingStateObserver : ExtendedEngineStateObserver<string>
    {
        public PanKeyBindingStateObserver(IContext context) : base(context, "keybindings.Pan")
        {
        }
    }
}
