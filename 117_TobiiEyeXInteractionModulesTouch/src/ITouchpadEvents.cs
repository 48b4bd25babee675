/*
 * Takes raw finger and button state through UpdateFingerAndButton and a finger group through
 * RaiseMovedEvent. It exposes events for button presses, one-, two- and three-finger taps, and
 * movement, with movement carrying TouchpadMoveEventArgs; DeviceAspectRatio can be read and
 * written.
 */
using System;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public interface ITouchpadEvents
    {
        event EventHandler AnyButtonPressed;
        event EventHandler Tapped;
        event EventHandler TwoFingerTapped;
        event EventHandler ThreeFingerTapped;
        event EventHandler<TouchpadMoveEventArgs> Moved;
        double DeviceAspectRatio { get; set; }
        void UpdateFingerAndButton(SynapticsFingerState fs, SynapticsButtonState buttonState);
        void RaiseMovedEvent(FingerGroup fingers);
    }
}
