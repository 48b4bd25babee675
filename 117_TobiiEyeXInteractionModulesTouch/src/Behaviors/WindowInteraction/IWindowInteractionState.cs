/*
 * One step of a window interaction state machine: each touchpad state change returns the state to
 * use next.
 */
using Tobii.EyeX.Interaction.Modules.TouchPad.States;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors.WindowInteraction
{
    public interface IWindowInteractionState
    {
        IWindowInteractionState Update(TouchPadStateChangedEventArgs touchPadStateChangedEventArgs);
    }
}
