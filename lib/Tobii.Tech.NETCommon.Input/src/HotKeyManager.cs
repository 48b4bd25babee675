using System;
using System.Collections.Generic;
using System.Windows.Interop;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Input.Threading;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.Tech.NETCommon.Input
{
    /// <summary>
    /// Registers system-wide hot keys. Windows delivers a registered combination only to this
    /// process, so registering also keeps it from other programs. Registrations live on one worker
    /// thread, which receives the WM_HOTKEY messages and calls the handlers.
    /// </summary>
    public class HotKeyManager : DisposableBase
    {
        private const int WmHotKey = 0x0312;

        private readonly User32Facade _user32;
        private readonly DispatcherWorkerThread _thread;
        private readonly Dictionary<int, Action> _handlers = new Dictionary<int, Action>();
        private int _lastId;

        public HotKeyManager(User32Facade user32)
        {
            _user32 = user32;
            _thread = new DispatcherWorkerThread("Hot key thread");
            _thread.Invoke(() => ComponentDispatcher.ThreadFilterMessage += OnThreadFilterMessage);
        }

        /// <summary>
        /// Returns the id to unregister with, or 0 when Windows refuses the combination (for example
        /// when another program holds it).
        /// </summary>
        public int Register(ModifierKeys modifiers, VirtualKey key, Action handler)
        {
            var id = 0;
            _thread.Invoke(() =>
            {
                var newId = ++_lastId;
                if (_user32.RegisterHotKey(IntPtr.Zero, newId, ToWin32Modifiers(modifiers), (uint)key))
                {
                    _handlers[newId] = handler;
                    id = newId;
                }
            });
            return id;
        }

        public void Unregister(int id)
        {
            _thread.Invoke(() =>
            {
                if (_handlers.Remove(id))
                {
                    _user32.UnregisterHotKey(IntPtr.Zero, id);
                }
            });
        }

        /// <summary>
        /// MOD_ALT, MOD_CONTROL, MOD_SHIFT and MOD_WIN; Any registers the bare key.
        /// </summary>
        private static uint ToWin32Modifiers(ModifierKeys modifiers)
        {
            if (modifiers == ModifierKeys.Any)
            {
                return 0;
            }

            uint result = 0;
            result |= (modifiers & ModifierKeys.Alt) != 0 ? 0x1u : 0;
            result |= (modifiers & ModifierKeys.Ctrl) != 0 ? 0x2u : 0;
            result |= (modifiers & ModifierKeys.Shift) != 0 ? 0x4u : 0;
            result |= (modifiers & ModifierKeys.Win) != 0 ? 0x8u : 0;
            return result;
        }

        private void OnThreadFilterMessage(ref MSG msg, ref bool handled)
        {
            if (msg.message == WmHotKey && _handlers.TryGetValue(msg.wParam.ToInt32(), out var handler))
            {
                handler();
                handled = true;
            }
        }

        protected override void DisposeManagedResources()
        {
            _thread.Invoke(() =>
            {
                foreach (var id in _handlers.Keys)
                {
                    _user32.UnregisterHotKey(IntPtr.Zero, id);
                }

                _handlers.Clear();
            });
            _thread.Dispose();
            base.DisposeManagedResources();
        }
    }
}
