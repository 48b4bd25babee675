namespace Tobii.Tech.NETCommon.Hooks
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using Tobii.Tech.NETCommon.ClrExtensions;
    using Tobii.Tech.NETCommon.Input;
    using Tobii.Tech.NETCommon.Input.Threading;
    using Tobii.Tech.NETCommon.Interop;

    /// <summary>
    ///     A low-level Windows hook, installed on a worker thread whose dispatcher pumps the messages the
    ///     hook is called from. Each event goes to <see cref="OnDataReceived" />; an event for which it
    ///     sets a positive result is swallowed, any other is passed on to the next hook.
    /// </summary>
    /// <typeparam name="T">The hook struct lParam points at.</typeparam>
    public abstract class LowLevelHookDevice<T> : DisposableBase, IHookSink<T> where T : struct
    {
        private readonly IDispatcherWorkerThread _workerThread;
        private readonly Win32HookType _hookType;
        private User32Facade _user32;

        /// <summary>
        ///     Held in a field for as long as the hook can call it, so the collector cannot take it.
        /// </summary>
        private readonly User32Facade.HookProc _hookProc;

        private IntPtr _hook;

        /// <param name="name">Names the hook in error reports.</param>
        /// <param name="register">Install the hook at once.</param>
        protected LowLevelHookDevice(IDispatcherWorkerThread workerThread, Win32HookType hookType, IInputAcquisitionProfile acquisitionProfile, string name, bool register)
        {
            _workerThread = workerThread;
            _hookType = hookType;
            _hookProc = HookCallback;
            AcquisitionProfile = acquisitionProfile;
            Name = name;

            if (register)
            {
                Register();
            }
        }

        public string Name { get; }

        protected IInputAcquisitionProfile AcquisitionProfile { get; set; }

        public bool IsRegistered { get; private set; }

        public void Register()
        {
            _workerThread.Invoke(() =>
            {
                if (IsRegistered)
                {
                    return;
                }

                _user32 = _user32 ?? new User32();
                _hook = _user32.SetWindowsHookEx((int)_hookType, _hookProc, Marshal.GetHINSTANCE(typeof(LowLevelHookDevice<T>).Module), 0);
                if (_hook == IntPtr.Zero)
                {
                    OnError(new Win32Exception(Marshal.GetLastWin32Error()));
                    return;
                }

                IsRegistered = true;
            });
        }

        public void Unregister()
        {
            _workerThread.Invoke(() =>
            {
                if (!IsRegistered)
                {
                    return;
                }

                _user32.UnhookWindowsHookEx(_hook);
                _hook = IntPtr.Zero;
                IsRegistered = false;
            });
        }

        public abstract void OnDataReceived(int message, T data, out int callbackLresult);

        public virtual void OnError(Exception exception)
        {
            Trace.TraceError("{0}: {1}", Name, exception);
        }

        private IntPtr HookCallback(int code, IntPtr wParam, IntPtr lParam)
        {
            // A negative code must go straight on to the next hook.
            if (code >= 0)
            {
                var result = 0;
                try
                {
                    OnDataReceived(wParam.ToInt32(), Marshal.PtrToStructure<T>(lParam), out result);
                }
                catch (Exception ex)
                {
                    OnError(ex);
                }

                if (result > 0)
                {
                    return new IntPtr(result);
                }
            }

            return _user32.CallNextHookEx(_hook, code, wParam, lParam);
        }

        protected override void DisposeManagedResources()
        {
            Unregister();
            base.DisposeManagedResources();
        }
    }
}
