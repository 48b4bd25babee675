/*
 * Reports which Windows desktop is receiving input, and raises DesktopChanged when a hooked Win32
 * event arrives. The constructor only logs the name of the starting desktop. StartListening
 * installs the hook, and DisposeNativeResources removes it if one was installed.
 * IsDefaultDesktopActive opens, names and closes the input desktop on each call, using the same
 * GetDesktopNameFrom helper as the constructor.
 */
using System;
using System.Text;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Experience.Logging.Abstractions;
using static Tobii.Tech.NETCommon.Interop.User32Facade;

namespace Tobii.EyeX.Common.Win32;

public sealed class DesktopManager : Tobii.Tech.NETCommon.ClrExtensions.DisposableBase
{
    private readonly User32Facade _user32;
    /// <summary>
    /// Held in a field so the delegate handed to native code is not garbage-collected while the
    /// hook is live; it is cleared only after unhooking.
    /// </summary>
    private WinEventDelegate? _desktopSwitchCallback;
    private IntPtr _desktopSwitchEventHandle;

    /// <summary>
    /// The empty default handler means Invoke never sees a null delegate, even when nothing has
    /// subscribed.
    /// </summary>
    public event EventHandler DesktopChanged = (_, _) => {};

    public DesktopManager(User32Facade user32)
    {
        _user32 = user32;
        _desktopSwitchCallback = DesktopSwitchCallback;
        var activeDesktopHandle = _user32.OpenInputDesktop(0, false, 0);
        var desktopName = GetDesktopNameFrom(activeDesktopHandle);
        _user32.CloseDesktop(activeDesktopHandle);
        this.LogDebug($"Started on desktop name: <{desktopName}>");
    }

    public void StartListening()
    {
        // Hooks only event type 32. Until this runs, DesktopChanged is never raised and disposal
        // has nothing to unhook.
        _desktopSwitchEventHandle = _user32.SetWinEventHook(32, 32, IntPtr.Zero, _desktopSwitchCallback, 0, 0, 2);
    }

    public bool IsDefaultDesktopActive()
    {
        var currentDesktopHandle = _user32.OpenInputDesktop(0, false, 0);

        if (currentDesktopHandle == IntPtr.Zero)
        {
            this.LogDebug("Could not get a handle to the current desktop. Likely it's not the desktop we are running on then.");
            return false;
        }

        var currentDesktopName = GetDesktopNameFrom(currentDesktopHandle);
        // This is a case-insensitive substring match: a name of "Default" returns true and
        // "Winlogon" returns false.
        if (currentDesktopName.IndexOf("default", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            _user32.CloseDesktop(currentDesktopHandle);
            return true;
        }

        _user32.CloseDesktop(currentDesktopHandle);
        return false;
    }

    private string GetDesktopNameFrom(IntPtr desktopHandle)
    {
        const int namebufferSize = 255;

        var nameBuffer = new byte[namebufferSize];
        _user32.GetUserObjectInformation(desktopHandle, 2, nameBuffer, namebufferSize, out var byteCount);

        // A count of zero or less yields an empty name rather than an exception.
        if (byteCount <= 0)
        {
            return "";
        }

        // The reported count includes the trailing null terminator, which is dropped here: for
        // "Default", byteCount is 8 and 7 bytes are decoded with Encoding.Default.
        var desktopNameRaw = new byte[byteCount - 1];
        Array.Copy(nameBuffer, desktopNameRaw, byteCount - 1);
        return Encoding.Default.GetString(desktopNameRaw);
    }

    protected override void DisposeNativeResources()
    {
        base.DisposeNativeResources();

        if (_desktopSwitchEventHandle == IntPtr.Zero)
        {
            return;
        }

        _user32.UnhookWinEvent(_desktopSwitchEventHandle);
        _desktopSwitchEventHandle = IntPtr.Zero;
        _desktopSwitchCallback = null;
    }

    private void DesktopSwitchCallback(IntPtr hwineventhook, uint eventtype, IntPtr hwnd, int idobject, int idchild, uint dweventthread, uint dwmseventtime)
    {
        DesktopChanged.Invoke(this, null);
    }
}
