/*
 * Tracks whether a drag-and-drop image window is on screen by hooking window show and hide events
 * for all processes, starting at construction. Each callback reads the window's class name into a
 * reused StringBuilder and ignores anything but "SysDragImage". For a matching window it sets
 * IsDragging and raises IsDraggingChanged. DisposeNativeResources removes the hook.
 */
using System;
using System.Text;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;
using static Tobii.Tech.NETCommon.Interop.User32Facade;

namespace Tobii.EyeX.Common.Win32;

public class DragAndDropManager : DisposableBase
{
    private readonly User32Facade _user32;
    private IntPtr _dragAndDropEventHandle;
    /// <summary>
    /// Kept in a readonly field so the delegate handed to native code stays reachable for the
    /// hook's lifetime.
    /// </summary>
    private readonly WinEventDelegate? _dragAndDropCallback;
    private readonly StringBuilder _classNameStringBuilder;

    public bool IsDragging { get; private set; }

    public event EventHandler IsDraggingChanged = (_, _) => {};

    public DragAndDropManager()
    {
        _user32 = new User32();
        // The capacity of 100 bounds how many characters GetClassName may write, so longer class
        // names are cut short and cannot match.
        _classNameStringBuilder = new StringBuilder(100);
        _dragAndDropCallback = OnDragAndDrop;
        // Events 0x8002 to 0x8003 are object show and object hide. They are raised for every
        // window, so the callback filters them by class name.
        _dragAndDropEventHandle = _user32.SetWinEventHook(0x8002, 0x8003, IntPtr.Zero, _dragAndDropCallback, 0, 0, 0);
    }

    private void OnDragAndDrop(IntPtr hwineventhook, uint eventtype, IntPtr hwnd, int idobject, int idchild, uint dweventthread, uint dwmseventtime)
    {
        // Cleared on every call because the same builder is reused across callbacks.
        _classNameStringBuilder.Clear();
        _user32.GetClassName(hwnd, _classNameStringBuilder, _classNameStringBuilder.Capacity);

        if (_classNameStringBuilder.ToString() != "SysDragImage")
        {
            return;
        }

        switch (eventtype)
        {
            case 0x8002:
                this.LogDebug($"Started drag and drop for {hwnd.ToString()}");
                IsDragging = true;
                // Raised on every show of a drag image, even when IsDragging was already true.
                IsDraggingChanged.Invoke(this, null);
                break;
            case 0x8003:
                this.LogDebug($"Stopped drag and drop for {hwnd.ToString()}");
                IsDragging = false;
                IsDraggingChanged.Invoke(this, null);
                break;
            default:
                // Cannot fire while the hook covers only 0x8002 and 0x8003. Widening that range
                // makes this throw inside the callback.
                throw new ArgumentException(@"Unhandled event type: " + eventtype.ToString());
        }
    }

    protected override void DisposeNativeResources()
    {
        _user32.UnhookWinEvent(_dragAndDropEventHandle);
        _dragAndDropEventHandle = IntPtr.Zero;
    }
}
