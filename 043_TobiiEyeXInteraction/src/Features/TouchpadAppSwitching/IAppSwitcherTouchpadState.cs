/*
 * Contract for one touchpad state in app switching. Each handler returns the state to use next,
 * which may be the same instance.
 */
using Tobii.EyeX.Interaction.Modules.TouchPad;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;

namespace Tobii.EyeX.Interaction.Features.TouchpadAppSwitching
{
    public interface IAppSwitcherTouchpadState
    {
        IAppSwitcherTouchpadState OnTouchpadMoved(TouchpadMoveEventArgs e);
        IAppSwitcherTouchpadState OnTouchPadStateChanged(TouchPadStateChangedEventArgs e);
    }
}
