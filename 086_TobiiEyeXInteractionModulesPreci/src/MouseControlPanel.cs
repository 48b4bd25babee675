/*
 * Exposes Win32 GetDoubleClickTime, the system double-click interval in milliseconds.
 */
using System.Runtime.InteropServices;

namespace Tobii.EyeX.Interaction.Modules.PrecisionTouchpad
{
    public static class MouseControlPanel
    {
        [DllImport("user32.dll")]
        public static extern uint GetDoubleClickTime();
    }
}
