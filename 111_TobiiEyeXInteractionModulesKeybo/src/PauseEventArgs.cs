/*
 * Event data with a single flag that tells handlers whether pause is enabled.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight
{
    public class PauseEventArgs : EventArgs
    {
        public bool PauseEnabled { get; set; }
    }
}
