/*
 * Watches the engine's activate key binding state as a string value, and the base observer does
 * all the work.
 */
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.Interaction;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    public class ActivationKeyBindingStateObserver : ExtendedEngineStateObserver<string>
    {
        public ActivationKeyBindingStateObserver(IContext context) : base(context, "keybindings.Activate")
        {
        }
    }
}
