/*
 * Watches the engine's zoom key binding state as a string value through the base observer.
 */
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.Interaction;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    public class ZoomKeyBindingStateObserver : ExtendedEngineStateObserver<string>
    {
        public ZoomKeyBindingStateObserver(IContext context) : base(context, "keybindings.Zoom") { }
    }
}
