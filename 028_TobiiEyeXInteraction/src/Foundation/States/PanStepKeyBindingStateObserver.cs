/*
 * Watches the engine's pan step key binding state as a string value through the base observer.
 */
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.Interaction;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    public class PanStepKeyBindingStateObserver : ExtendedEngineStateObserver<string>
    {
        public PanStepKeyBindingStateObserver(IContext context) : base(context, "keybindings.PanStep") { }
    }
}
