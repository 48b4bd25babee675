using System.Runtime.InteropServices;

namespace Tobii.EyeX.Interaction.Modules.PrecisionTouchpad
{
    /// <summary>
    /// Wraps the user32 call so callers can use the system double-click time.
    /// </summary>
    public static class MouseControlPanel
    {
        /// <summary>
        /// The GetDoubleClickTime function retrieves the current double-click time for the mouse.
        /// </summary>
        /// <see cref="https://msdn.microsoft.com/en-us/library/windows/desktop/ms646258(v=vs.85).aspx"/>
        /// <returns>If the function succeeds, the return value is the current double-click time, in milliseconds. If no mouse is installed, the return value is zero.</returns>
        [DllImport("user32.dll")]
        public static extern uint GetDoubleClickTime();
    }
}
