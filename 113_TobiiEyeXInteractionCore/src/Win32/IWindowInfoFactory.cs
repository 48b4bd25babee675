using System;

namespace Tobii.EyeX.Interaction.Core.Win32
{
    /// <summary>
    /// Reads window facts straight from the system, with no caching.
    /// </summary>
    public interface IWindowInfoFactory
    {
        /// <summary>
        /// Null for a window that does not exist or cannot be read.
        /// </summary>
        WindowInfo GetWindowInfo(IntPtr windowHandle, int processId);

        string GetWindowClassName(IntPtr windowHandle);

        IntPtr GetWindowParent(IntPtr windowHandle);

        int GetWindowProcessId(IntPtr windowHandle);
    }
}
