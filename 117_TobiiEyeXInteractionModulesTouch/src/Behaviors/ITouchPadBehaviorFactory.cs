/*
 * Contract for a factory that returns an instance of any requested type through Create<T> and
 * takes ITouchPadBehavior objects back through Release.
 */
using Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors.ZoomInteraction;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors
{
    public interface ITouchPadBehaviorFactory
    {
        T Create<T>();
        void Release(ITouchPadBehavior touchPadState);
    }
}
