using System;
using System.Collections.Generic;
using System.Windows;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    /// <summary>
    /// Queries and changes native windows by handle, and also reports key state.
    /// </summary>
    public interface INativeWindowUtils
    {
        string ToolTipsClassName { get; }
        IntPtr TaskbarHandle { get; }
        IntPtr DesktopChildWindowFromPoint(Tech.NETCommon.Mathematics.Vector2 searchPoint);
        IntPtr WindowFromPoint(Point point);
        IntPtr AncestorWindowFromPoint(Point point);
        IntPtr AncestorWindowFromHandle(IntPtr handle);
        IntPtr GetForegroundWindow();
        void SetForegroundWindow(IntPtr handle);
        bool IsKeyPressed(int virtualKey);
        string GetWindowClassName(IntPtr wnd);
        string GetWindowTitle(IntPtr windowHandle);
        bool IsDesktop(IntPtr wnd);
        bool IsTaskBar(IntPtr wnd);
        bool IsInChildTreeOf(IntPtr wnd, IntPtr parentToLookFor);
        bool IsInChildTreeOf(IntPtr wnd, string parentToLookFor);
        /// <summary>
        /// Walks up the parent chain testing each handle, by default to a depth of four.
        /// </summary>
        bool IsInChildTreeOf(IntPtr wnd, Predicate<IntPtr> match, int depth = 4);
        Rect GetWindowRect(IntPtr handle);
        void SetWindowTransparent(IntPtr windowHandle, bool transparent);
        /// <summary>
        /// Check if a window is associated with an interactable area to the user
        /// </summary>
        /// <param name="rootWindowHandle">The windows that has a style of WS_POPUP and is the first above the dead root window</param>
        /// <returns>True If the window has an associated window layer with an interactable area.
        /// This is a handy method to support UWP shells such as the starting screen and all user dialogs
        /// </returns>
        bool IsInteractableWindow(IntPtr rootWindowHandle);
        bool IsForegroundWindow(IntPtr window);
        bool IsVisible(IntPtr windowHandle);
        bool IsWindow(IntPtr windowHandle);
        Rect GetTaskBarBounds();
        /// <summary>
        /// Maps each handle to the z-order index of its ancestor window.
        /// </summary>
        Dictionary<IntPtr, uint> GetAncestorWindowZIndexes(IEnumerable<IntPtr> windowHandles);

        int GetProcessIdFromWindowHandle(IntPtr windowHandle);

        // Input: windowHandle: handle to the top level window.
        User32Facade.WindowInformation GetWindowInformation(IntPtr windowHandle);
    }
}
