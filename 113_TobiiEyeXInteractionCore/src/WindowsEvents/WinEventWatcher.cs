using System;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Text;
using System.Windows.Threading;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Core.WindowsEvents
{
    /// <summary>
    /// The system's window events as one observable. The hook is set on the dispatcher's thread,
    /// which pumps the messages an out-of-context hook needs, while anyone is subscribed.
    /// </summary>
    public class WinEventWatcher
    {
        public enum WinEventType : uint
        {
            SystemForeground = 0x0003,
            ObjectCreate = 0x8000,
            ObjectCloaked = 0x8017
        }

        private const uint WinEventOutOfContext = 0x0000;
        private const int ObjectIdWindow = 0;

        private readonly User32Facade _user32;

        public WinEventWatcher(User32Facade user32, Dispatcher dispatcher)
        {
            _user32 = user32;
            Observable = System.Reactive.Linq.Observable.Create<WinEventData>(observer =>
            {
                // The delegate is kept by the closure for as long as the hook is set.
                User32Facade.WinEventDelegate callback = (hook, eventType, hwnd, idObject, idChild, thread, time) =>
                {
                    if (idObject == ObjectIdWindow && hwnd != IntPtr.Zero)
                    {
                        observer.OnNext(new WinEventData(_user32, (WinEventType)eventType, hwnd));
                    }
                };
                var hookHandle = dispatcher.Invoke(() => _user32.SetWinEventHook((uint)WinEventType.SystemForeground,
                    (uint)WinEventType.ObjectCloaked, IntPtr.Zero, callback, 0, 0, WinEventOutOfContext));
                return () =>
                {
                    GC.KeepAlive(callback);
                    dispatcher.Invoke(() => _user32.UnhookWinEvent(hookHandle));
                };
            }).Publish().RefCount();
        }

        public IObservable<WinEventData> Observable { get; }
    }

    /// <summary>
    /// One window event: its type and window, with the window's process and class read when
    /// first asked for.
    /// </summary>
    public class WinEventData
    {
        private readonly User32Facade _user32;
        private int? _processId;
        private string _processName;
        private string _className;

        public WinEventData(User32Facade user32, WinEventWatcher.WinEventType winEventTypeId, IntPtr windowHandle)
        {
            _user32 = user32;
            WinEventTypeId = winEventTypeId;
            WindowHandle = windowHandle;
        }

        public WinEventWatcher.WinEventType WinEventTypeId { get; }

        public IntPtr WindowHandle { get; }

        public bool IsRootWindow => _user32.GetAncestor(WindowHandle, User32Facade.GA_ROOT) == WindowHandle;

        public int ProcessId
        {
            get
            {
                if (_processId == null)
                {
                    _user32.GetWindowThreadProcessId(WindowHandle, out var processId);
                    _processId = (int)processId;
                }

                return _processId.Value;
            }
        }

        public string ProcessName
        {
            get
            {
                if (_processName == null)
                {
                    try
                    {
                        _processName = Process.GetProcessById(ProcessId).ProcessName;
                    }
                    catch (ArgumentException)
                    {
                        // The process has already exited.
                        _processName = string.Empty;
                    }
                }

                return _processName;
            }
        }

        public string ClassName
        {
            get
            {
                if (_className == null)
                {
                    var className = new StringBuilder(256);
                    _className = _user32.GetClassName(WindowHandle, className, className.Capacity) > 0 ? className.ToString() : string.Empty;
                }

                return _className;
            }
        }
    }
}
