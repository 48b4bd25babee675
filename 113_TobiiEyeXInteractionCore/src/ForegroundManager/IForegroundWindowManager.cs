using System;

namespace Tobii.EyeX.Interaction.Core.ForegroundManager
{
    /// <summary>
    /// Brings a window to the foreground and gives it focus.
    /// </summary>
    public interface IForegroundWindowManager
    {
        void ForegroundWindow(IntPtr windowHandle);
    }
}
