/*
 * Exposes the current touchpad state and an event raised when it changes.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.States
{
    public interface ITouchPadStateMachine
    {
        event EventHandler<TouchPadStateChangedEventArgs> StateChanged;
        TouchPadStateBase State { get; }
    }
}
