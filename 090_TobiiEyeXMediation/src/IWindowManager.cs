using System;
using System.Collections.Generic;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Windows;

namespace Tobii.EyeX.Mediation
{
    /// <summary>
    /// Window cache queries plus the mapping between virtual window names and internal ids.
    /// </summary>
    public interface IWindowManager : IDisposable
    {
        /// <summary>
        /// Returns the associated process id of the window wit the specified hwnd.
        /// Requires the IntPtr because of the User32 interface.
        /// </summary>
        uint GetProcessIdFromWindow(IntPtr hwnd);

        WindowInfoMgd2 GetCachedWindowInfo(ulong hwnd);
        IEnumerable<WindowInfoMgd2> GetWindowInfosWithinRectangle(Rectangle bounds, out IntPtr focusedWindowId);
        IEnumerable<ulong> GetHwndsWithinRectangle(Rectangle bounds);
        /// <summary>
        /// Win32CachedWindowManager ignores this callback.
        /// </summary>
        void MetroWindowDisappeared(MetroWindowDisappearedCallback cb);
        /// <summary>
        /// Removed windows are reported as decimal strings of the handle's low 32 bits.
        /// </summary>
        void WindowRemoved(WindowRemovedCallback cb);

        /// <param name="zLinkWindowId">
        ///     Use IntPtr.Zero to indicate no link, Use -1 to link to topmost,
        ///     Use -2 to link to non-topmost. Otherwise use give hwnd associated with window. If the given window id is the topmost
        ///     or
        ///     if it is not found, link with non-topmost.
        /// </param>
        /// <param name="virtualWindowId">Must not be zero</param>
        void AddOrUpdateVirtualWindow(Rectangle bounds, int z, UInt64 virtualWindowId, IntPtr zLinkWindowId);

        /// <summary>
        /// Expects the same id that was passed to AddOrUpdateVirtualWindow.
        /// </summary>
        void RemoveVirtualWindow(UInt64 virtualWindowId);

        /// <summary>
        /// Returns the same id for the same name every time, and never returns zero. That makes the
        /// result suitable as the virtualWindowId for AddOrUpdateVirtualWindow.
        /// </summary>
        ulong VirtualWindowIdToShotgunId(string windowId);

        /// <param name="virtualWindowId">Exact string match required. If not found, null is returned.</param>
        bool TryGetVirtualWindowIdByShotgunId(ulong internalId, out string virtualWindowId);

        /// <summary>
        /// Start and stop are forwarded to the cache. After disposal they do nothing.
        /// </summary>
        void StartWindowsCache();

        void StopWindowsCache();

        /// <summary>
        /// Returns an empty array, never null, when no data is available.
        /// </summary>
        UInt64[] GetPointCacheImage(out int width, out int height);
    }
}
