/*
 * Event arguments that carry just a settable EventKind.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    public class MouseEmulatorEventArgs : System.EventArgs
    {
        public EventKind Kind { get; set; }
    }
}
