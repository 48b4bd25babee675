/*
 * Raises WindowForegrounded with the reported window handle each time hooked event 3 arrives. The
 * hook covers all processes and is installed by Start. Dispose removes the hook and releases the
 * callback delegate; it does nothing if Start was never called.
 */
using System;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using static Tobii.Tech.NETCommon.Interop.User32Facade;

namespace Tobii.EyeX.Common.Win32;

public sealed class ForegroundWindowDetector : IDisposable
{
    public event EventHandler<WindowForegroundedEventArgs> WindowForegrounded = (_, _) => {};

    private readonly User32Facade _user32;
    private IntPtr _winEventHookHandle;

    // Keep pinned here to prevent garbage collection when being passed as function pointer.
    private WinEventDelegate? _winEventProcCallbackPinner;

    public ForegroundWindowDetector(User32Facade user32)
    {
        _user32 = user32;
        _winEventProcCallbackPinner = WinEventProcCallback;
    }

    public void Start()
    {
        _winEventHookHandle = _user32.SetWinEventHook(3, 3, IntPtr.Zero, _winEventProcCallbackPinner, 0, 0, 0);
    }

    private void WinEventProcCallback(IntPtr hwineventhook, uint eventtype, IntPtr hwnd, int idobject, int idchild, uint dweventthread, uint dwmseventtime)
    {
        // Ignores any other event type, in line with the 3..3 range passed to SetWinEventHook.
        if (eventtype != 3)
        {
            return;
        }

        WindowForegrounded.Invoke(this, new WindowForegroundedEventArgs(hwnd));
    }

    public void Dispose()
    {
        if (_winEventHookHandle != IntPtr.Zero)
        {
            _user32.UnhookWinEvent(_winEventHookHandle);
            _winEventHookHandle = IntPtr.Zero;
            // Released only after unhooking, so native code never holds a pointer to a collected
            // delegate.
            _winEventProcCallbackPinner = null;
        }
    }
}

/// <summary>
/// Carries the raw window handle from the hook callback; it is set once, in the constructor.
/// </summary>
public class WindowForegroundedEventArgs : EventArgs
{
    public IntPtr WindowHandle { get; private set; }

    public WindowForegroundedEventArgs(IntPtr windowHandle)
    {
        WindowHandle = windowHandle;
    }
}
