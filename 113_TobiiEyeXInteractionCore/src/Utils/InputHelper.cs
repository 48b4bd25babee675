using System.Runtime.InteropServices;
using System.Windows.Controls;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    /// <summary>
    /// Injects input as if it came from the user's own devices.
    /// </summary>
    public static class InputHelper
    {
        private const uint InputMouse = 0;
        private const uint MouseEventWheel = 0x0800;
        private const uint MouseEventHorizontalWheel = 0x01000;

        private static readonly User32Facade User32 = new User32();

        /// <summary>
        /// One wheel event of the given delta (120 is one notch); positive scrolls up or right.
        /// </summary>
        public static void MouseFreeScroll(int delta, Orientation orientation)
        {
            var input = new User32Facade.Input { Type = InputMouse };
            input.Data.Mouse.MouseData = unchecked((uint)delta);
            input.Data.Mouse.Flags = orientation == Orientation.Vertical ? MouseEventWheel : MouseEventHorizontalWheel;
            User32.SendInput(1, new[] { input }, Marshal.SizeOf(typeof(User32Facade.Input)));
        }
    }
}
