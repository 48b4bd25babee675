/*
 * Contract for a factory that returns an instance of any requested type through Create<T> and
 * takes TouchPadStateBase objects back through Release.
 */
using Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors.ZoomInteraction;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.States
{
    public interface ITouchPadStateFactory
    {
        T Create<T>();
        void Release(TouchPadStateBase touchPadState);
    }
}
