/*
 * Event data with a single flag that tells handlers whether go-dark is enabled.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight
{
    public class GoDarkEventArgs : EventArgs
    {
        public bool GoDarkEnabled { get; set; }
    }
}
