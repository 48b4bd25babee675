/*
 * Event data carrying only the kind of mouse emulator event.
 */
using System;

namespace Tobii.EyeX.Interaction.Foundation.Input.Mouse
{
    public class MouseEmulatorEventArgs : EventArgs
    {
        public EventKind Kind { get; set; }
    }
}
