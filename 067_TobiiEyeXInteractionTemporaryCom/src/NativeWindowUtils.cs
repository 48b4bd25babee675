namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using Tobii.Tech.NETCommon.Interop;
    using Tobii.Tech.NETCommon.Logging;
    using Tobii.Tech.NETCommon.Mathematics;

    /// <summary>
    /// Provides utility methods for interacting with native window logic. 
    /// </summary>
    /// <remarks>
    /// The system taskbar is also considered a window.
    /// </remarks>
    public class NativeWindowUtils : INativeWindowUtils
    {
        public NativeWindowUtils(User32Facade user32, Kernel32Facade kernel32)
        {
            this._user32 = user32;
            this._kernel32 = kernel32;
            // The taskbar is looked up once here and again on demand in the getter.
            this.TaskbarHandle = _user32.FindWindow("Shell_TrayWnd", null);
            this.ToolTipsClassName = "tooltips_class32";
        }

        public string ToolTipsClassName { get; private set; }

        public IntPtr TaskbarHandle
        {
            get
            {
                // The taskbar is looked up again when the handle is missing or no longer a window,
                // for example after the shell restarts.
                if (_taskbarHandle == IntPtr.Zero || !_user32.IsWindow(_taskbarHandle))
                {
                    _taskbarHandle = _user32.FindWindow("Shell_TrayWnd", null);
                }

                return _taskbarHandle;
            }
            private set { _taskbarHandle = value; }
        }

        public Rect GetTaskBarBounds()
        {
            var taskBarHandle = this.TaskbarHandle;
            if (taskBarHandle == IntPtr.Zero)
            {
                // Returns an empty Rect when no taskbar window exists.
                return new Rect();
            }
            else
            {
                return GetWindowRect(taskBarHandle);
            }
        }

        public IntPtr DesktopChildWindowFromPoint(Vector2 searchPoint)
        {
            var desktopRootHandle = _user32.GetDesktopWindow();

            // Coordinates are truncated to whole pixels.
            var point = new Win32Point((int)searchPoint.X, (int)searchPoint.Y);
            // Only direct children of the desktop are tested, so the result is a top-level window.
            // Disabled, invisible and transparent windows are skipped.
            return _user32.ChildWindowFromPointEx(desktopRootHandle, point, User32Facade.CwpSkipdisabled | User32Facade.CwpSkipinvisible | User32Facade.CwpSkiptransparent);
        }

        public IntPtr WindowFromPoint(Point point)
        {
            return _user32.WindowFromPoint(new Win32Point(point));
        }

        public IntPtr AncestorWindowFromPoint(Point point)
        {
            var windowHandle = _user32.WindowFromPoint(new Win32Point(point));
            return AncestorWindowFromHandle(windowHandle);
        }

        public IntPtr AncestorWindowFromHandle(IntPtr handle)
        {
            // GARoot walks up to the top-level window, so child controls map to their root window.
            return _user32.GetAncestor(handle, User32Facade.GARoot);
        }

        public IntPtr GetForegroundWindow()
        {
            return _user32.GetForegroundWindow();
        }

        /// <summary>
        /// Forces the passed window to the foreground.  The process must be the same that has focus currently.
        /// </summary>
        /// <param name="handle">The window handle to focus.</param>
        public void SetForegroundWindow(IntPtr handle)
        {
            // Nothing is done when the window is already in front.
            var foreGround = _user32.GetForegroundWindow();

            if (foreGround != handle)
            {
                // Get the thread ID's for the foreground and active windows.
                var dummy = (uint)0;
                // Attaching this thread's input to the foreground window's thread lets the calls
                // below change activation and focus, which Windows otherwise restricts. The detach
                // at the end undoes the join.
                var currentThreadProcessId = _kernel32.GetCurrentThreadId();
                // The return value is the thread id. The out value receives the process id and is
                // not used.
                var foreGroundProcessId = _user32.GetWindowThreadProcessId(foreGround, out dummy);

                // Attach the current foreground window process thread input to the process thread input
                _user32.AttachThreadInput(currentThreadProcessId, foreGroundProcessId, true);

                // Directly set the foreground window and set the focus, making it active.
                _user32.BringWindowToTop(handle);
                _user32.SetForegroundWindow(handle);
                _user32.SetFocus(handle);
                _user32.SetActiveWindow(handle);

                // Detach the foreground window process thread input from the current window thread input.
                _user32.AttachThreadInput(currentThreadProcessId, foreGroundProcessId, false);
            }
        }

        public bool IsKeyPressed(int virtualKey)
        {
            // The high-order bit of GetAsyncKeyState is set when the key is down at the moment of
            // the call.
            return (_user32.GetAsyncKeyState(virtualKey) & 0x8000) != 0;
        }

        public string GetWindowClassName(IntPtr wnd)
        {
            var className = new StringBuilder(256);
            // Class names longer than the buffer are cut off.
            _user32.GetClassName(wnd, className, 256);
            return className.ToString();
        }

        public string GetWindowTitle(IntPtr windowHandle)
        {
            var title = new StringBuilder(256);
            // Titles longer than 255 characters are cut off.
            _user32.GetWindowText(windowHandle, title, 256);
            return title.ToString();
        }

        public bool IsDesktop(IntPtr wnd)
        {
            // Covers both the shell window's tree and the desktop list view found under WorkerW.
            return IsInChildTreeOf(wnd, _user32.GetShellWindow()) || IsInChildTreeOf(wnd, FindWindows8DesktopWindowParent());
        }

        public bool IsTaskBar(IntPtr wnd)
        {
            // The primary taskbar is matched by handle, and secondary-monitor taskbars by class
            // name.
            return IsInChildTreeOf(wnd, this.TaskbarHandle) || IsInChildTreeOf(wnd, "Shell_SecondaryTrayWnd");
        }

        public bool IsInChildTreeOf(IntPtr wnd, IntPtr parentToLookFor)
        {
            // Without this check, a zero target would match when the walk reaches a window with no
            // parent and GetParent returns zero.
            if (parentToLookFor == IntPtr.Zero)
            {
                return false;
            }

            return IsInChildTreeOf(wnd, p => p == parentToLookFor);
        }

        public bool IsInChildTreeOf(IntPtr wnd, string parentToLookFor)
        {
            return IsInChildTreeOf(wnd, w => GetWindowClassName(w) == parentToLookFor);
        }

        /// <summary>
        /// Only ancestors are tested, never wnd itself, and at most depth levels. With depth 4 the
        /// walk goes from the parent up to the great-great-grandparent.
        /// </summary>
        public bool IsInChildTreeOf(IntPtr wnd, Predicate<IntPtr> match, int depth = 4)
        {
            if (wnd.ToInt64() == 0 || depth == 0)
                return false;

            var parent = _user32.GetParent(wnd);

            if (match(parent))
            {
                return true;
            }
            else
            {
                return IsInChildTreeOf(parent, match, depth - 1);
            }
        }

        /// <summary>
        /// Only used for tests.
        /// Helper function to get a window's rectangle.
        /// </summary>
        public Rect GetWindowRect(IntPtr handle)
        {
            var rect = new Win32Rect();
            // If the call fails, the rect stays all zero.
            _user32.GetWindowRect(handle, ref rect);

            return rect; // implicit cast to Rect
        }

        public void SetWindowTransparent(IntPtr windowHandle, bool transparent)
        {
            // Extend the window style so that it isn't VISIBLE or clickable.
            var hWndExtendedStyle = _user32.GetWindowLong(windowHandle, User32Facade.GwlExstyle);

            if (transparent)
            {
                // WS_EX_TRANSPARENT lets mouse input pass through to the windows below.
                hWndExtendedStyle |= User32Facade.WsExTransparent;
            }
            else
            {
                hWndExtendedStyle &= ~User32Facade.WsExTransparent;
            }

            var error = _user32.SetWindowLong(windowHandle, User32Facade.GwlExstyle, hWndExtendedStyle);
            if (error == 0 && _user32.GetWindowLong(windowHandle, User32Facade.GwlExstyle) != hWndExtendedStyle)
            {
                throw new Win32Exception("Interop call to SetWindowLong failed");
            }
        }

        /// <summary>
        /// Only used for tests.
        /// </summary>
        public bool IsInteractableWindow(IntPtr rootWindowHandle)
        {
            var extendedStyle = _user32.GetWindowLong(rootWindowHandle, User32Facade.GwlExstyle);
            var isNoActivate = (extendedStyle & 0x8) == 0x8;
            if (isNoActivate)
            {
                // The window has Do not activate set so we assume it's not interactible.
                return true;
            }

            // Checking for the extended style tool window flag as well, since we don't want to check for desktop screenshots and the window might not desktop/taskbar.
            var isToolWindow = (extendedStyle & User32Facade.WsExToolwindow) == User32Facade.WsExToolwindow;
            // Either style check alone ends the method with true. Tool windows that are part of
            // the desktop fall through to false.
            if (isToolWindow && !this.IsDesktop(rootWindowHandle))
            {
                // ToolWindows that are the desktop are very non interactible, but other toolwindows might be aswell.
                return true;
            }

            return false;
        }

        public bool IsForegroundWindow(IntPtr window)
        {
            // Root windows are compared, so any child of the foreground window also counts.
            return _user32.GetForegroundWindow() == AncestorWindowFromHandle(window);
        }

        public bool IsVisible(IntPtr windowHandle)
        {
            return _user32.IsWindowVisible(windowHandle);
        }

        public bool IsWindow(IntPtr windowHandle)
        {
            return _user32.IsWindow(windowHandle);
        }

        public Dictionary<IntPtr, UInt32> GetAncestorWindowZIndexes(IEnumerable<IntPtr> windowHandles)
        {
            // Duplicates are removed so the number of results can reach the number of distinct
            // handles.
            var handlesToSearchFor = windowHandles.Distinct().ToList();
            var numHandlesToSearchFor = handlesToSearchFor.Count;

            Dictionary<IntPtr, UInt32> windowHandlesToZIndexes = new Dictionary<IntPtr, UInt32>();
            IntPtr currentWindow = IntPtr.Zero;

            while (windowHandlesToZIndexes.Count != numHandlesToSearchFor)
            {
                // Z-index of topmost window is zero
                UInt32 currentZIndex = 0u;
                // FindWindowEx with a zero parent walks top-level windows in Z order from the top.
                // The index is incremented before each lookup, so the first window found gets 1
                // and the next gets 2. A pass stops after 1000 windows or at the end of the list.
                // At the end of the list currentWindow is zero and every top-level window has been
                // visited, so the search stops.
                while (currentZIndex++ < 1000 && (currentWindow = _user32.FindWindowEx(IntPtr.Zero, currentWindow, null, null)) != IntPtr.Zero)
                {
                    // Remove both tests for the handle and consumes it, so each handle is recorded
                    // once.
                    if (handlesToSearchFor.Remove(currentWindow))
                    {
                        windowHandlesToZIndexes.Add(currentWindow, currentZIndex);
                    }
                }

                if (currentWindow == IntPtr.Zero)
                {
                    break;
                }
            }

            return windowHandlesToZIndexes;
        }

        public int GetProcessIdFromWindowHandle(IntPtr windowHandle)
        {
            UInt32 windowProcessID;
            _user32.GetWindowThreadProcessId(windowHandle, out windowProcessID);
            // The unsigned id is cast to int, matching the type Process APIs use.
            return (int)windowProcessID;
        }

        public User32Facade.WindowInformation GetWindowInformation(IntPtr windowHandle)
        {
            var windowInformation = new User32Facade.WindowInformation(null);
            _user32.GetWindowInfo(windowHandle, ref windowInformation);
            return windowInformation;
        }

        private IntPtr FindWindows8DesktopWindowParent()
        {
            IntPtr desktopWindowParent = IntPtr.Zero;

            // Windows 8.1 uses a ListView to show the desktop, and we don't want to count clicks there (i.e. typing on the desktop, pressing the open button)
            var currentWorkerDesktopWindowHandle = _user32.FindWindowEx(IntPtr.Zero, IntPtr.Zero, "WorkerW", null);
            // Every top-level WorkerW is checked until one hosts SHELLDLL_DefView. The list view
            // is then looked up under that window.
            while (desktopWindowParent == IntPtr.Zero && currentWorkerDesktopWindowHandle != IntPtr.Zero)
            {
                desktopWindowParent = _user32.FindWindowEx(currentWorkerDesktopWindowHandle, IntPtr.Zero, "SHELLDLL_DefView", null);
                currentWorkerDesktopWindowHandle = _user32.FindWindowEx(IntPtr.Zero, currentWorkerDesktopWindowHandle, "WorkerW", null);
            }

            var desktopListView = _user32.FindWindowEx(desktopWindowParent, IntPtr.Zero, "SysListView32", null);
            return desktopListView;
        }

        private readonly User32Facade _user32;
        private readonly Kernel32Facade _kernel32;
        private System.IntPtr _taskbarHandle;
    }
}
