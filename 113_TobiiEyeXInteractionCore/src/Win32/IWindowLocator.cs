using System;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Win32
{
    /// <summary>
    /// Finds the top-level window of a process at a screen point.
    /// </summary>
    public interface IWindowLocator
    {
        IntPtr GetProcessWindowFromPoint(Vector2 point, int desiredProcessId);

        IntPtr GetProcessWindowFromPoint(Vector2 point, out int processId);

        IntPtr GetAlternativeHandleForWindow(IntPtr windowHandle, Vector2 point);

        void ClearCache();

        bool IsWindowModernUiAppContainer(IntPtr windowHandle, bool checkParent = false);
    }
}
