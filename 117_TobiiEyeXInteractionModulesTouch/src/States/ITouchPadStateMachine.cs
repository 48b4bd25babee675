/*
 * Exposes the current TouchPadStateBase and a StateChanged event that carries
 * TouchPadStateChangedEventArgs.
 */
using System;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.States
{
    public interface ITouchPadStateMachine
    {
        event EventHandler<TouchPadStateChangedEventArgs> StateChanged;
        TouchPadStateBase State { get; }
    }
}
