namespace ZalreRia.SharedComponents.Utilities
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Threading;
    using Extensions;

    /// <summary>
    /// A system-wide low-level mouse hook on the thread of the given dispatcher. While paused the
    /// hook is removed, so no events are raised.
    /// </summary>
    public sealed class LowLevelMouseHook : DisposableBase
    {
        private readonly Dispatcher _dispatcher;

        // Held in a field so the delegate outlives the native hook that calls it.
        private readonly NativeMethods.LowLevelHookProc _hookProc;
        private IntPtr _hook;

        public LowLevelMouseHook(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            _hookProc = HookCallback;
            ResumeHook();
        }

        public event EventHandler<LowLevelMouseEventArgs> MouseMoved;

        public event EventHandler<LowLevelMouseEventArgs> MouseDown;

        public event EventHandler<LowLevelMouseEventArgs> MouseUp;

        public void PauseHook()
        {
            _dispatcher.Invoke(new Action(Unhook));
        }

        public void ResumeHook()
        {
            _dispatcher.Invoke(new Action(() =>
            {
                if (_hook == IntPtr.Zero)
                {
                    _hook = NativeMethods.SetWindowsHookEx(NativeMethods.WH_MOUSE_LL, _hookProc, NativeMethods.GetModuleHandle(null), 0);
                }
            }));
        }

        protected override void Dispose(bool disposeManaged)
        {
            Unhook();
        }

        private void Unhook()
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
                var data = (NativeMethods.MSLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(NativeMethods.MSLLHOOKSTRUCT));
                var message = (MouseMessage)wParam.ToInt32();
                var args = new LowLevelMouseEventArgs((data.flags & NativeMethods.LLMHF_INJECTED) != 0, ButtonOf(message), message, new Point(data.x, data.y));
                switch (message)
                {
                    case MouseMessage.MouseMove:
                        MouseMoved.Raise(this, args);
                        break;
                    case MouseMessage.LeftDown:
                    case MouseMessage.RightDown:
                    case MouseMessage.MiddleDown:
                        MouseDown.Raise(this, args);
                        break;
                    case MouseMessage.LeftUp:
                    case MouseMessage.RightUp:
                    case MouseMessage.MiddleUp:
                        MouseUp.Raise(this, args);
                        break;
                }
            }

            return NativeMethods.CallNextHookEx(_hook, nCode, wParam, lParam);
        }

        private static MouseButtons ButtonOf(MouseMessage message)
        {
            switch (message)
            {
                case MouseMessage.LeftDown:
                case MouseMessage.LeftUp:
                    return MouseButtons.Left;
                case MouseMessage.RightDown:
                case MouseMessage.RightUp:
                    return MouseButtons.Right;
                case MouseMessage.MiddleDown:
                case MouseMessage.MiddleUp:
                    return MouseButtons.Middle;
                default:
                    return MouseButtons.None;
            }
        }
    }
}
