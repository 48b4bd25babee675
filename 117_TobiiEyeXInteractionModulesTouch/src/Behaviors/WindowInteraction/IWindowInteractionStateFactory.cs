/*
 * Creates window interaction states by type and takes them back through Release.
 */
namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors.WindowInteraction
{
    public interface IWindowInteractionStateFactory
    {
        T Create<T>();
        void Release(IWindowInteractionState touchPadState);
    }
}
