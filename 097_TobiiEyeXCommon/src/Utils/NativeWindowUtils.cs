/*
 * Answers questions about windows through User32: which window lies under a point, its root
 * ancestor, class name, rectangle and z-order, and whether it belongs to the desktop or the
 * taskbar. The desktop and taskbar checks walk up to four parent levels looking for a known shell
 * window, matched by handle or by class name. Other helpers force a window to the foreground by
 * briefly attaching input to the foreground thread, toggle the transparent extended style, and
 * classify windows as topmost or tool windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Common.Utils
{
    public static class NativeWindowUtils
    {
        private static readonly User32Facade User32 = new User32();
        private static readonly Kernel32Facade Kernel32 = new Kernel32();

        static NativeWindowUtils()
        {
            // The taskbar handle is read once, when the type is initialised, and never refreshed.
            TaskbarHandle = User32.FindWindow("Shell_TrayWnd", null);
            ToolTipsClassName = "tooltips_class32";
        }

        /// <summary>
        /// Searches each top-level WorkerW window for a SHELLDLL_DefView child, then returns that
        /// view's SysListView32 child. If no view is found, defview stays zero, and the final
        /// lookup searches the desktop's children instead.
        /// </summary>
        private static IntPtr FindWindows8DesktopWindowParent()
        {
            var worker = User32.FindWindowEx(IntPtr.Zero, IntPtr.Zero, "WorkerW", null);
            var defview = IntPtr.Zero;
            while ((defview == IntPtr.Zero) && (worker != IntPtr.Zero))
            {
                // retry until we find
                defview = User32.FindWindowEx(worker, IntPtr.Zero, "SHELLDLL_DefView", null);
                // Once defview is found, worker still moves on, but the loop then ends.
                worker = User32.FindWindowEx(IntPtr.Zero, worker, "WorkerW", null);
            }
            return User32.FindWindowEx(defview, IntPtr.Zero, "SysListView32", null);
        }

        public static IntPtr DesktopChildWindowFromPoint(Vector2 searchPoint)
        {
            var desktopHandle = User32.GetDesktopWindow();
            const uint CWP_SKIPINVISIBLE = 0x0001;
            const uint CWP_SKIPTRANSPARENT = 0x0004;
            const uint CWP_SKIPDISABLED = 0x0002;
            // Examines only direct children of the desktop, skipping invisible, transparent and
            // disabled ones. The point's coordinates are truncated to int.
            return User32.ChildWindowFromPointEx(desktopHandle, new Win32Point((int)searchPoint.X, (int)searchPoint.Y),
                CWP_SKIPINVISIBLE | CWP_SKIPTRANSPARENT | CWP_SKIPDISABLED);
        }

        public static IntPtr WindowFromPoint(Point point)
        {
            return User32.WindowFromPoint(new Win32Point(point));
        }

        public static IntPtr AncestorWindowFromPoint(Point point)
        {
            return AncestorWindowFromHandle(User32.WindowFromPoint(new Win32Point(point)));
        }

        public static IntPtr AncestorWindowFromHandle(IntPtr handle)
        {
            const uint GA_ROOT = 2;
            // GA_ROOT follows parent links up to the root window, so a child control maps to its
            // top-level window.
            return User32.GetAncestor(handle, GA_ROOT);
        }

        public static void SetForegroundWindow(IntPtr handle)
        {
            var fgWindow = User32.GetForegroundWindow();
            if (fgWindow != handle)
            {
                var iCurID = Kernel32.GetCurrentThreadId();
                var iWinID = 0u;
                // The return value is the thread id. The process id written to iWinID is not used.
                var iFgID = User32.GetWindowThreadProcessId(fgWindow, out iWinID);
                // Windows limits which threads may set the foreground window. Attaching this
                // thread's input to the foreground thread lets the calls below take effect, and
                // the attachment is undone after them.
                User32.AttachThreadInput(iCurID, iFgID, true);
                User32.BringWindowToTop(handle);
                User32.SetForegroundWindow(handle);
                User32.SetFocus(handle);
                User32.SetActiveWindow(handle);
                User32.AttachThreadInput(iCurID, iFgID, false);
            }
        }

        public static string GetWindowClassName(IntPtr wnd)
        {
            // The buffer holds up to 255 characters plus the terminator, so longer class names are
            // cut.
            const int capacity = 256;
            var className = new StringBuilder(capacity);
            User32.GetClassName(wnd, className, capacity);
            return className.ToString();
        }

        public static bool IsDesktop(IntPtr wnd)
        {
            // Matches windows below the shell window, or below the desktop list view. The parent
            // window itself never matches, only its descendants.
            return IsInChildTreeOf(wnd, User32.GetShellWindow()) ||
                   IsInChildTreeOf(wnd, FindWindows8DesktopWindowParent());
        }

        public static bool IsTaskBar(IntPtr wnd)
        {
            // The secondary taskbar is matched by class name, so a secondary taskbar on any
            // monitor counts.
            return IsInChildTreeOf(wnd, TaskbarHandle) || IsInChildTreeOf(wnd, "Shell_SecondaryTrayWnd");
        }

        public static bool IsInChildTreeOf(IntPtr wnd, IntPtr parentToLookFor)
        {
            // A zero handle is rejected up front. Otherwise any window whose parent chain ends in
            // zero would match.
            return parentToLookFor != IntPtr.Zero &&
                   IsInChildTreeOf(wnd, w => w == parentToLookFor);
        }

        public static bool IsInChildTreeOf(IntPtr wnd, string parentToLookFor)
        {
            return IsInChildTreeOf(wnd, w => GetWindowClassName(w) == parentToLookFor);
        }

        /// <summary>
        /// Tests the parent, then the grandparent, and so on for up to depth levels, never wnd
        /// itself. Example: for a button inside a panel inside a top-level window, match sees the
        /// panel, then the window, then zero (the window's parent). The next call then returns
        /// false because the handle is zero.
        /// </summary>
        public static bool IsInChildTreeOf(IntPtr wnd, Predicate<IntPtr> match, int depth = 4)
        {
            if (wnd.ToInt64() == 0 || depth == 0)
                return false;

            var parent = User32.GetParent(wnd);

            if (match(parent))
                return true;

            return IsInChildTreeOf(parent, match, depth - 1);
        }

        public static Rect GetWindowRect(IntPtr handle)
        {
            var rectangle = new Win32Rect();
            User32.GetWindowRect(handle, ref rectangle);
            return (Rect)rectangle;
        }

        public static void SetWindowTransparentFlag(IntPtr windowHandle, bool transparent)
        {
            // Sets or clears WS_EX_TRANSPARENT and keeps every other extended style bit.
            var extendedStyle = User32.GetWindowLong(windowHandle, GWL_EXSTYLE);
            if (transparent)
                extendedStyle |= WS_EX_TRANSPARENT;
            else
                extendedStyle &= ~WS_EX_TRANSPARENT;
            // A zero result is treated as failure only when the style did not change, since zero
            // can also be a valid previous style.
            if (User32.SetWindowLong(windowHandle, GWL_EXSTYLE, extendedStyle) == 0 && User32.GetWindowLong(windowHandle, GWL_EXSTYLE) != extendedStyle)
                throw new System.ComponentModel.Win32Exception("Interop call to SetWindowLong failed");
        }

        public static bool IsInteractableWindow(IntPtr rootWindowHandle)
        {
            var extendedWindowStyle = User32.GetWindowLong(rootWindowHandle, GWL_EXSTYLE);

            if ((extendedWindowStyle & WS_EX_TOPMOST) == WS_EX_TOPMOST)
                return true; // TASKMANAGER and such

            // A tool window counts only if it is not part of the desktop. Any other window returns
            // false.
            if ((extendedWindowStyle & WS_EX_TOOLWINDOW) == WS_EX_TOOLWINDOW && !IsDesktop(rootWindowHandle))
                return true; // Fullscreen 3D games

            return false;
        }

        public static bool IsForegroundWindow(IntPtr window)
        {
            // Root ancestors are compared, so a child control of the foreground window also gives
            // true.
            return (User32.GetForegroundWindow() == AncestorWindowFromHandle(window));
        }

        /// <summary>
        /// Gives each input handle that is a top-level window its 1-based position in z-order,
        /// counted from the top. FindWindowEx with a zero parent and no class or title steps
        /// through top-level windows from top to bottom. Example: handles A and B at positions 3
        /// and 7 give {A:3, B:7} after visiting 7 windows. Handles that are not top-level are left
        /// out of the result.
        /// </summary>
        public static Dictionary<IntPtr, uint> GetAncestorWindowZIndices(IEnumerable<IntPtr> windowHandles)
        {
            // Duplicates are removed so that the count matches the number of entries that can be
            // found.
            var remainingWindowHandles = windowHandles.Distinct().ToList();
            var totalNumberOfWindows = remainingWindowHandles.Count;

            var windowZIndices = new Dictionary<IntPtr, uint>();
            var ptr = IntPtr.Zero;
            uint zIndex = 0;
            // Stops once every handle is found or at the end of the list, so unknown handles
            // cannot make it loop forever.
            while ((windowZIndices.Count != totalNumberOfWindows) && ((ptr = User32.FindWindowEx(IntPtr.Zero, ptr, null, null)) != IntPtr.Zero))
            {
                zIndex++;
                if (remainingWindowHandles.Remove(ptr))
                    windowZIndices.Add(ptr, zIndex);
            }

            return windowZIndices;
        }

        private static IntPtr TaskbarHandle { get; set; }
        public static string ToolTipsClassName { get; private set; }

        /// <summary>
        /// These are the extended window style index and bits tested against GetWindowLong results.
        /// </summary>
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private const int WS_EX_TOPMOST = 8;
        private const int WS_EX_TOOLWINDOW = 128;
    }
}
