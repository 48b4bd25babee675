/*
 * Wraps a native window cache handle for managed callers. The constructor gets the handle from
 * WindowsCache.Initialize, and each public method passes it to the matching WindowsCache call.
 * Dispose releases the handle once and then sets it to IntPtr.Zero, so any later calls pass
 * IntPtr.Zero to the native side.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace Tobii.JalmeTro.Common.WindowsCacheBridgeNs
{
    public class WindowsCacheBridge : IDisposable
    {
        IntPtr _windowsCache;
        /// <summary>
        /// Type of callback used to get callbacks when windows are destroyed and created
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void WindowCacheCallback(uint code, IntPtr hwnd);

        /// <summary>
        /// Type of callback used to get callbacks when metro windows are destroyed
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void MetroWindowDisappearedCallback(IntPtr hwnd);

        WindowCacheCallback _cacheCallback;
        MetroWindowDisappearedCallback _metroWindowCallback;

        public WindowsCacheBridge()
        {
            _windowsCache = WindowsCache.Initialize();
        }

        private void deInitialize()
        {
            // Checking for zero here, together with the reset below, makes a repeated Dispose do
            // nothing instead of releasing the same handle twice.
            if (_windowsCache != IntPtr.Zero)
            {
                // Deinitialize runs before Terminate on the same handle.
                WindowsCache.Deinitialize(_windowsCache);
                WindowsCache.Terminate(_windowsCache);
                _windowsCache = IntPtr.Zero;
            }
        }

        public void PopulateCache()
        {
            WindowsCache.PopulateCache(_windowsCache);
        }
        /// <summary>
        /// The window handle goes to the native cache's disregard list, and RemoveFromDisregardList
        /// takes it back out.
        /// </summary>
        public void AddToDisregardList(IntPtr hwnd)
        {
            WindowsCache.AddToDisregardList(_windowsCache, hwnd);
        }
        public void RemoveFromDisregardList(IntPtr hwnd)
        {
            WindowsCache.RemoveFromDisregardList(_windowsCache,hwnd);
        }


        protected virtual void Dispose([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            // When disposing is false, nothing is released.
            if (disposing)
            {
                deInitialize();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
