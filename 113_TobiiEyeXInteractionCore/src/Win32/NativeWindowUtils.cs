/*
 * Wraps User32 and Kernel32 calls through the injected facades into window queries used for
 * interaction. These cover the window under a point, root ancestors, taskbar and desktop detection
 * by walking up parent chains, forcing the foreground window, toggling click-through style and
 * ranking windows by Z order. The taskbar handle is cached and looked up again whenever it becomes
 * invalid.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;

using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Utils;

namespace Tobii.EyeX.Interaction.Core.Win32
{
    // Documentation about these APIs: http://msdn.microsoft.com/en-us/library/windows/desktop/aa383751(v=vs.85).aspx
    public class NativeWindowUtils : INativeWindowUtils
    {
        #region Members

        private readonly User32Facade _user32;
        private readonly Kernel32Facade _kernel32;
        /// <summary>
        /// Cached taskbar handle; read it through TaskbarHandle, which revalidates it.
        /// </summary>
        private IntPtr _taskbarHandle;

        #endregion

        #region Constructor

        public NativeWindowUtils(User32Facade user32, Kernel32Facade kernel32)
        {
            _user32 = user32;
            _kernel32 = kernel32;
            TaskbarHandle = _user32.FindWindow("Shell_TrayWnd", null);
            ToolTipsClassName = "tooltips_class32";
        }

        #endregion

        #region Properties

        public string ToolTipsClassName { get; private set; }

        public IntPtr TaskbarHandle
        {
            get
            {
                // The lookup is repeated when the cached handle is zero or no longer names a
                // window.
                if (_taskbarHandle == IntPtr.Zero || !_user32.IsWindow(_taskbarHandle))
                {
                    _taskbarHandle = _user32.FindWindow("Shell_TrayWnd", null);
                }
                return _taskbarHandle;
            }
            private set { _taskbarHandle = value; }
        }

        #endregion

        #region Public Methods

        public Rect GetTaskBarBounds()
        {
            var taskBarHandle = TaskbarHandle;
            // An empty Rect stands for no taskbar.
            if (taskBarHandle == IntPtr.Zero)
            {
                return new Rect();
            }

            return GetWindowRect(taskBarHandle);
        }

        public IntPtr DesktopChildWindowFromPoint(Vector2 searchPoint)
        {
            // http://msdn.microsoft.com/en-us/library/windows/desktop/ms633526(v=vs.85).aspx

            var desktop = _user32.GetDesktopWindow();
            // The point is truncated to whole pixels. Only direct children of the desktop, that is
            // top-level windows, are returned, and invisible, disabled and transparent ones are
            // skipped.
            return _user32.ChildWindowFromPointEx(desktop,
                new Win32Point((int)searchPoint.X, (int)searchPoint.Y),
                                                ChildWindowFromPointFlags.SkipInvisible |
                                                ChildWindowFromPointFlags.SkipDisabled |
                                                ChildWindowFromPointFlags.SkipTransparent);
        }

        public IntPtr WindowFromPoint(Point point)
        {
            // http://msdn.microsoft.com/en-us/library/windows/desktop/dd145937(v=vs.85).aspx
            return _user32.WindowFromPoint(new Win32Point(point));
        }

        public IntPtr AncestorWindowFromPoint(Point point)
        {
            // Gives the root top-level window that owns whatever window lies under the point.
            return AncestorWindowFromHandle(_user32.WindowFromPoint(new Win32Point(point)));
        }
        
        public IntPtr AncestorWindowFromHandle(IntPtr handle)
        {
            // http://msdn.microsoft.com/en-us/library/windows/desktop/ms633515(v=vs.85).aspx
            return _user32.GetAncestor(handle, User32Facade.GA_ROOT);
        }

        public IntPtr GetForegroundWindow()
        {
            return _user32.GetForegroundWindow();
        }

        /// <summary>
        /// Windows normally lets only the thread that owns foreground input change focus, so this
        /// thread's input is attached to the foreground window's thread around the focus calls and
        /// detached after. Nothing happens when the handle is already in the foreground.
        /// </summary>
        public void SetForegroundWindow(IntPtr handle)
        {
            var foregroundWindow = _user32.GetForegroundWindow();
            if (foregroundWindow != handle)
            {
                var currentThreadId = _kernel32.GetCurrentThreadId();
                var tmpProcessId = 0u;
                var foregroundThreadId = _user32.GetWindowThreadProcessId(foregroundWindow, out tmpProcessId);
                _user32.AttachThreadInput(currentThreadId, foregroundThreadId, true);
                _user32.BringWindowToTop(handle);
                _user32.SetForegroundWindow(handle);
                _user32.SetFocus(handle);
                _user32.SetActiveWindow(handle);
                _user32.AttachThreadInput(currentThreadId, foregroundThreadId, false);
            }
        }

        public bool IsKeyPressed(int virtualKey)
        {
            // The high bit of GetAsyncKeyState is set while the key is down.
            return (_user32.GetAsyncKeyState(virtualKey) & 0x8000) != 0;
        }

        public string GetWindowClassName(IntPtr wnd)
        {
            // Names longer than 255 characters are cut, since the buffer also holds the
            // terminator; the same holds for titles below.
            var str = new StringBuilder(256);
            _user32.GetClassName(wnd, str, 256);
            return str.ToString();
        }

        public string GetWindowTitle(IntPtr windowHandle)
        {
            var str = new StringBuilder(256);
            _user32.GetWindowText(windowHandle, str, 256);
            return str.ToString();
        }

        public bool IsDesktop(IntPtr wnd)
        {
            // A window counts as desktop when its parent chain reaches either the shell window or
            // the Windows 8 desktop list view.
            return IsInChildTreeOf(wnd, _user32.GetShellWindow()) || IsInChildTreeOf(wnd, FindWindows8DesktopWindowParent());
        }

        public bool IsTaskBar(IntPtr wnd)
        {
            // The main taskbar is matched by handle, and taskbars on other monitors by their class
            // name.
            return IsInChildTreeOf(wnd, TaskbarHandle) || IsInChildTreeOf(wnd, "Shell_SecondaryTrayWnd");
        }

        public bool IsInChildTreeOf(IntPtr wnd, IntPtr parentToLookFor)
        {
            // A zero target would match the zero parent that top-level windows report, so it is
            // rejected.
            if (parentToLookFor == IntPtr.Zero)
            {
                return false;
            }

            return IsInChildTreeOf(wnd, w => w == parentToLookFor);
        }

        public bool IsInChildTreeOf(IntPtr wnd, string parentToLookFor)
        {
            return IsInChildTreeOf(wnd, w => GetWindowClassName(w) == parentToLookFor);
        }

        /// <summary>
        /// Only ancestors are tested, never wnd itself, up to depth levels (4 by default); the walk
        /// stops early at a zero handle.
        /// </summary>
        public bool IsInChildTreeOf(IntPtr wnd, Predicate<IntPtr> match, int depth = 4)
        {
            if (wnd.ToInt64() == 0 || depth == 0)
            {
                return false;
            }

            var parentHandle = _user32.GetParent(wnd);
            if (match(parentHandle))
            {
                return true;
            }

            return IsInChildTreeOf(parentHandle, match, depth - 1);
        }

        public Rect GetWindowRect(IntPtr handle)
        {
            Win32Rect rectangle = new Win32Rect();
            _user32.GetWindowRect(handle, ref rectangle);

            return (Rect)rectangle;
        }

        public void SetWindowTransparent(IntPtr windowHandle, bool transparent)
        {
            // Only WS_EX_TRANSPARENT is flipped; every other extended style bit is kept.
            int style = _user32.GetWindowLong(windowHandle, (int)GetWindowLongIndex.GWL_EXSTYLE);

            if (transparent)
            {
                style |= (int)ExtendedWindowStyle.WS_EX_TRANSPARENT;
            }
            else
            {
                style &= ~(int)ExtendedWindowStyle.WS_EX_TRANSPARENT;
            }

            // SetWindowLong returns the previous style, so a zero return is read as a failure
            // only when the new style was not applied.
            if (_user32.SetWindowLong(windowHandle, (int)GetWindowLongIndex.GWL_EXSTYLE, style) == 0
                && _user32.GetWindowLong(windowHandle, (int)GetWindowLongIndex.GWL_EXSTYLE) != style)
            {
                throw new Win32Exception("Interop call to SetWindowLong failed");
            }
        }

        public bool IsInteractableWindow(IntPtr rootWindowHandle)
        {
            var style = _user32.GetWindowLong(rootWindowHandle, (int)GetWindowLongIndex.GWL_EXSTYLE);
            // Topmost windows, and tool windows outside the desktop, count as interactable.
            if ((style & (int)ExtendedWindowStyle.WS_EX_TOPMOST) == (int)ExtendedWindowStyle.WS_EX_TOPMOST)
            {
                // Taskbar, popup windows, etc.
                return true;
            }

            if ((style & (int)ExtendedWindowStyle.WS_EX_TOOLWINDOW) == (int)ExtendedWindowStyle.WS_EX_TOOLWINDOW && !IsDesktop(rootWindowHandle))
            {
                return true;
            }

            return false;
        }

        public bool IsForegroundWindow(IntPtr window)
        {
            // Comparing with the root ancestor lets a child handle match its foreground top-level
            // window.
            return _user32.GetForegroundWindow() == AncestorWindowFromHandle(window);
        }

        public bool IsZoomed(IntPtr windowHandle)
        {
            return NativeMethodsNotYetInCommon.IsZoomed(windowHandle);
        }

        public bool IsVisible(IntPtr windowHandle)
        {
            return _user32.IsWindowVisible(windowHandle);
        }

        public bool IsWindow(IntPtr windowHandle)
        {
            return _user32.IsWindow(windowHandle);
        }

        /// <summary>
        /// Walks top-level windows from the top of the Z order and gives each requested handle its
        /// 1-based position. Duplicates collapse, and handles that are not top-level or lie below
        /// the first 1000 windows are left out; a handle third from the top maps to 3.
        /// </summary>
        public System.Collections.Generic.Dictionary<IntPtr, uint> GetAncestorWindowZIndexes(System.Collections.Generic.IEnumerable<IntPtr> windowHandles)
        {
            // to reduce number of windows we need to inspect, we store it in a list
            // that way we can remove them once we found them
            var handlesDistinct = windowHandles.Distinct().ToList();
            var handlesToFind = handlesDistinct.Count;

            var result = new System.Collections.Generic.Dictionary<IntPtr, uint>();
            IntPtr handle = IntPtr.Zero;

            // Loop until we found all windows we searched for,
            // but at most "1000" windows as we dont want to loop for ages (ending in an endless loop)
            var zIndex = 0u;
            // The post-increment checks the old value, so the topmost window gets index 1 and at
            // most 1000 windows are inspected.
            while (result.Count != handlesToFind && zIndex++ < 1000u)
            {
                // iterate over windows
                // FindWindowEx ordering: GetTopWindow (see http://support.microsoft.com/kb/84125)
                handle = _user32.FindWindowEx(IntPtr.Zero, handle, null, null);

                // no window/no handle, end 
                if (handle == IntPtr.Zero)
                {
                    break;
                }

                // if a window was found, test if it matches and add it
                if (handlesDistinct.Remove(handle))
                {
                    result.Add(handle, zIndex);
                }
            }

            return result;
        }

        public int GetProcessIdFromWindowHandle(IntPtr windowHandle)
        {
            uint processId;
            _user32.GetWindowThreadProcessId(windowHandle, out processId);
            return (int)processId;
        }

        public User32Facade.WindowInformation GetWindowInformation(IntPtr windowHandle)
        {
            var info = new User32Facade.WindowInformation(null);
            _user32.GetWindowInfo(windowHandle, ref info);
            return info;
        }

        #endregion

        // From http://stackoverflow.com/questions/14295309/wpf-get-mouse-position-over-windows-8-desktop-in-screen-coordinates	
        #region Private Methods

        private IntPtr FindWindows8DesktopWindowParent()
        {
            // Scans top-level WorkerW windows for the one hosting SHELLDLL_DefView and returns its
            // SysListView32 child. If none hosts it, progman stays zero and the last search runs
            // over top-level windows instead.
            var progman = IntPtr.Zero;
            var shellLayerParent = _user32.FindWindowEx(IntPtr.Zero, IntPtr.Zero, "WorkerW", null);
            while (progman == IntPtr.Zero && shellLayerParent != IntPtr.Zero)
            {
                progman = _user32.FindWindowEx(shellLayerParent, IntPtr.Zero, "SHELLDLL_DefView", null);
                shellLayerParent = _user32.FindWindowEx(IntPtr.Zero, shellLayerParent, "WorkerW", null);
            }

            return _user32.FindWindowEx(progman, IntPtr.Zero, "SysListView32", null);
        }

        #endregion
    }
}
