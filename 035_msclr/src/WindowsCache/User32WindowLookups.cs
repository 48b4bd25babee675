using System;
using System.Collections.Generic;
using System.Text;
using Tobii.Tech.NETCommon.Interop;

/// <summary>
/// The window lookups the cache uses when its creator hands it none: top-level windows as user32
/// reports them.
/// </summary>
internal sealed class User32WindowLookups
{
    private readonly User32Facade _user32 = new User32();

    public IntPtr GetWindowFromPoint(int x, int y)
    {
        // The cache holds top-level windows, so a child window is answered with its root.
        var window = _user32.WindowFromPoint(new Win32Point(x, y));
        return window == IntPtr.Zero ? IntPtr.Zero : _user32.GetAncestor(window, (uint)User32Facade.GetAncestorFlags.GaRoot);
    }

    public void GetWindowInfo(IntPtr hwnd, out ScreenRect winRect, out int exStyle)
    {
        var info = new User32Facade.WindowInformation(null);
        if (!_user32.GetWindowInfo(hwnd, ref info))
        {
            winRect = new ScreenRect();
            exStyle = 0;
            return;
        }

        winRect = new ScreenRect(info.rcWindow.Left, info.rcWindow.Top, info.rcWindow.Right, info.rcWindow.Bottom);
        exStyle = (int)info.dwExStyle;
    }

    public void GetWindowRectangle(IntPtr hwnd, out ScreenRect winRect)
    {
        var rect = new Win32Rect();
        winRect = _user32.GetWindowRect(hwnd, ref rect) ? new ScreenRect(rect.Left, rect.Top, rect.Right, rect.Bottom) : new ScreenRect();
    }

    public string GetWindowClassName(uint handle)
    {
        var buffer = new StringBuilder(256);
        _user32.GetClassName(new IntPtr(handle), buffer, buffer.Capacity);
        return buffer.ToString();
    }

    /// <summary>
    /// Visible top-level windows, topmost first (the order EnumWindows walks them in).
    /// </summary>
    public uint[] EnumerateWindows()
    {
        var windows = new List<uint>();
        _user32.EnumWindows((hwnd, lParam) =>
        {
            if (_user32.IsWindowVisible(hwnd))
            {
                windows.Add((uint)hwnd.ToInt64());
            }
            return true;
        }, IntPtr.Zero);
        return windows.ToArray();
    }

    public IntPtr GetForegroundWindow()
    {
        return _user32.GetForegroundWindow();
    }
}
