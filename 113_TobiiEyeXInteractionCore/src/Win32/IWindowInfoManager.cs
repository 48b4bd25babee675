using System;

namespace Tobii.EyeX.Interaction.Core.Win32
{
    /// <summary>
    /// Cached window facts, kept up to date while they are asked for; WindowChanged tells when a
    /// cached window changed or went away.
    /// </summary>
    public interface IWindowInfoManager
    {
        event EventHandler<WindowChangedEventArgs> WindowChanged;

        int GetWindowProcessId(IntPtr windowHandle);

        WindowInfo GetWindowInfo(IntPtr windowHandle);

        string GetWindowClassName(IntPtr windowHandle);

        IntPtr GetWindowParent(IntPtr windowHandle);
    }
}
