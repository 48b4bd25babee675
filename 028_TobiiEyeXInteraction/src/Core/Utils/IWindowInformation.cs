/*
 * Reads a window's class name and text from its native handle.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public interface IWindowInformation
    {
        string GetWindowClassName(IntPtr hWnd);
        string GetWindowText(IntPtr hWnd);
    }
}
