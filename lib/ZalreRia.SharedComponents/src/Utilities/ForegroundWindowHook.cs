namespace ZalreRia.SharedComponents.Utilities
{
    using System;

    /// <summary>
    /// Reports each change of the foreground window (a WinEvent hook, installed by Hook on the
    /// calling thread, which must pump messages).
    /// </summary>
    public sealed class ForegroundWindowHook : DisposableBase
    {
        // Held in a field so the delegate outlives the native hook that calls it.
        private readonly NativeMethods.WinEventProc _winEventProc;
        private IntPtr _hook;

        public ForegroundWindowHook()
        {
            _winEventProc = OnWinEvent;
        }

        /// <summary>
        /// Raised with the handle of the new foreground window.
        /// </summary>
        public event Action<IntPtr> ForegroundWindowChanged;

        public void Hook()
        {
            if (_hook == IntPtr.Zero)
            {
                _hook = NativeMethods.SetWinEventHook(NativeMethods.EVENT_SYSTEM_FOREGROUND, NativeMethods.EVENT_SYSTEM_FOREGROUND, IntPtr.Zero, _winEventProc, 0, 0, NativeMethods.WINEVENT_OUTOFCONTEXT);
            }
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (_hook != IntPtr.Zero)
            {
                NativeMethods.UnhookWinEvent(_hook);
                _hook = IntPtr.Zero;
            }
        }

        private void OnWinEvent(IntPtr hWinEventHook, uint eventType, IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {
            ForegroundWindowChanged?.Invoke(hwnd);
        }
    }
}
