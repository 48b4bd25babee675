/*
 * Raises WindowForegrounded with the current foreground window handle whenever a root window is
 * created or brought to the foreground. The subscription to the WinEvent stream is created lazily
 * when the first handler is added and disposed when the last one is removed, both under one lock.
 * Each qualifying event queries User32 for the foreground window, and repeated handles and zero
 * handles are filtered out before the private event is raised.
 */
using System;
using System.Reactive.Linq;
using Tobii.EyeX.Interaction.Core.WindowsEvents;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Core.ForegroundManager
{
    public class EyeXForegroundWindowDetector : DisposableBase, IForegroundWindowDetector
    {
        private readonly User32Facade _user32;
        private readonly WinEventWatcher _winEventWatcher;
        private readonly object _subscriptionLock = new object();
        private IDisposable _windowOpenCloseSubscriber;

        public EyeXForegroundWindowDetector(User32Facade user32, WinEventWatcher winEventWatcher)
        {
            _user32 = user32;
            _winEventWatcher = winEventWatcher;
        }

        public event EventHandler<WindowForegroundedEventArgs> WindowForegrounded
        {
            add
            {
                lock (_subscriptionLock)
                {
                    RaiseWindowForegrounded += value;

                    // Only one subscription exists at a time, however many handlers attach.
                    if (_windowOpenCloseSubscriber == null)
                    {
                        // DistinctUntilChanged runs before the zero filter, so for handles A, 0, A
                        // the second A differs from the 0 before it and is raised again.
                        _windowOpenCloseSubscriber = _winEventWatcher.Observable.Where(WindowOpenedOrForegrounded)
                                                                     .Select(_ => _user32.GetForegroundWindow())
                                                                     .DistinctUntilChanged()
                                                                     .Where(x => x != IntPtr.Zero)
                                                                     .Subscribe(RaiseWindowForegroundedEvent);
                    }
                }
            }
            remove
            {
                lock (_subscriptionLock)
                {
                    RaiseWindowForegrounded -= value;

                    if (RaiseWindowForegrounded == null)
                    {
                        // Disposing ends the stream subscription; the next add builds a new one,
                        // whose distinct filter starts fresh.
                        _windowOpenCloseSubscriber?.Dispose();
                        _windowOpenCloseSubscriber = null;
                    }
                }
            }
        }

        private event EventHandler<WindowForegroundedEventArgs> RaiseWindowForegrounded;

        protected override void DisposeManagedResources()
        {
            base.DisposeManagedResources();
            // Only the stream subscription is ended here; attached handlers stay on the private
            // event.
            _windowOpenCloseSubscriber?.Dispose();
        }

        /// <summary>
        /// Accepts only root windows and, among those, only foreground and object-create events.
        /// </summary>
        private bool WindowOpenedOrForegrounded(WinEventData data)
        {
            if (!data.IsRootWindow)
            {
                return false;
            }

            if (data.WinEventTypeId == WinEventWatcher.WinEventType.SystemForeground)
            {
                return true;
            }

            if (data.WinEventTypeId == WinEventWatcher.WinEventType.ObjectCreate)
            {
                return true;
            }

            return false;
        }

        private void RaiseWindowForegroundedEvent(IntPtr data)
        {
            RaiseWindowForegrounded?.Invoke(this, new WindowForegroundedEventArgs(data));
        }
    }
}
