namespace ZalreRia.SharedComponents.Utilities
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Extensions;

    /// <summary>
    /// A system-wide low-level keyboard hook, installed on the thread of the given dispatcher
    /// (which pumps the messages the hook needs).
    /// </summary>
    public sealed class LowLevelKeyboardHook : DisposableBase
    {
        private static readonly Lazy<LowLevelKeyboardHook> LazyInstance = new Lazy<LowLevelKeyboardHook>(
            () => new LowLevelKeyboardHook(System.Windows.Application.Current != null ? System.Windows.Application.Current.Dispatcher : Dispatcher.CurrentDispatcher));

        // Held in a field so the delegate outlives the native hook that calls it.
        private readonly NativeMethods.LowLevelHookProc _hookProc;
        private IntPtr _hook;

        public LowLevelKeyboardHook(Dispatcher dispatcher)
        {
            _hookProc = HookCallback;
            dispatcher.Invoke(new Action(() => _hook = NativeMethods.SetWindowsHookEx(NativeMethods.WH_KEYBOARD_LL, _hookProc, NativeMethods.GetModuleHandle(null), 0)));
        }

        /// <summary>
        /// Raised for every key down and up anywhere in the session.
        /// </summary>
        public event EventHandler<LowLevelKeyboardEventArgs> KeyboardKeyPressed;

        /// <summary>
        /// The application-wide hook, installed on the application's dispatcher on first use.
        /// </summary>
        public static LowLevelKeyboardHook Instance
        {
            get { return LazyInstance.Value; }
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (_hook != IntPtr.Zero)
            {
                NativeMethods.UnhookWindowsHookEx(_hook);
                _hook = IntPtr.Zero;
            }
        }

        private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                var data = (NativeMethods.KBDLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(NativeMethods.KBDLLHOOKSTRUCT));
                var args = new LowLevelKeyboardEventArgs(
                    KeyInterop.KeyFromVirtualKey((int)data.vkCode),
                    (KeyMessage)wParam.ToInt32(),
                    (data.flags & NativeMethods.LLKHF_INJECTED) != 0);
                KeyboardKeyPressed.Raise(this, args);
            }

            return NativeMethods.CallNextHookEx(_hook, nCode, wParam, lParam);
        }
    }
}
