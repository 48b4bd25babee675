using System;
using Tobii.EyeX.Common.Utils;

namespace Tobii.EyeX.Interaction.Core.ForegroundManager
{
    /// <summary>
    /// Joins the foreground thread's input queue for the switch, which Windows otherwise refuses
    /// to a background process (see <see cref="NativeWindowUtils.SetForegroundWindow"/>). A zero
    /// handle is ignored.
    /// </summary>
    public class ForegroundWindowManager : IForegroundWindowManager
    {
        public void ForegroundWindow(IntPtr windowHandle)
        {
            if (windowHandle == IntPtr.Zero)
            {
                return;
            }

            NativeWindowUtils.SetForegroundWindow(windowHandle);
        }
    }
}
