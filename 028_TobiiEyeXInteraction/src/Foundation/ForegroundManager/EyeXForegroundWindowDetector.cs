/*
 * Reports when a different top-level window comes to the foreground, driven by the WinEventWatcher
 * stream. The public event subscribes to that stream lazily: the first handler builds the pipeline
 * and removing the last handler disposes it, both under one lock. Each root-window create or
 * foreground event triggers a fresh query of the foreground window. Only a changed, nonzero handle
 * is raised to handlers.
 */
using System;
using System.Reactive.Linq;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Interop;
using Tobii.EyeX.Interaction.Core.WindowsEvents;
using static Tobii.EyeX.Interaction.Core.WindowsEvents.WinEventWatcher;

namespace Tobii.EyeX.Interaction.Foundation.ForegroundManager
{
    public class EyeXForegroundWindowDetector : DisposableBase, IForegroundWindowDetector
    {
        private readonly User32Facade _user32;
        private readonly WinEventWatcher _winEventWatcher;
        private IDisposable _windowOpenCloseSubscriber;

        public event EventHandler<Tobii.EyeX.Interaction.TemporaryCommon.WindowForegroundedEventArgs> WindowForegrounded
        {
            add
            {
                lock (_subscriptionLock)
                {
                    RaiseWindowForegrounded += value;
                    if (_windowOpenCloseSubscriber == null)
                    {
                        // Window creation does not itself mean a foreground change, so the real
                        // foreground handle is re-read. DistinctUntilChanged then drops repeats,
                        // so creating a window while the same one stays in front raises nothing.
                        _windowOpenCloseSubscriber = _winEventWatcher.Observable
                                                                     .Where(WindowOpenedOrForegrounded)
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
                    // A null delegate means no handlers remain, so the subscription to the event
                    // stream is released.
                    if (RaiseWindowForegrounded == null)
                    {
                        _windowOpenCloseSubscriber?.Dispose();
                        _windowOpenCloseSubscriber = null;
                    }
                }
            }
        }

        /// <summary>
        /// Holds the actual handlers; the public event's accessors only add to and remove from it.
        /// </summary>
        private event EventHandler<Tobii.EyeX.Interaction.TemporaryCommon.WindowForegroundedEventArgs> RaiseWindowForegrounded;

        private object _subscriptionLock = new object();

        public EyeXForegroundWindowDetector(User32Facade user32, WinEventWatcher winEventWatcher)
        {
            _user32 = user32;
            _winEventWatcher = winEventWatcher;
        }

        protected override void DisposeManagedResources()
        {
            base.DisposeManagedResources();

            _windowOpenCloseSubscriber?.Dispose();
        }

        private bool WindowOpenedOrForegrounded(WinEventData data)
        {
            // Child windows and controls are ignored; only root windows can count.
            if (!data.IsRootWindow)
            {
                return false;
            }

            if (data.WinEventTypeId == WinEventType.SystemForeground)
            {
                return true;
            }

            if (data.WinEventTypeId == WinEventType.ObjectCreate)
            {
                return true;
            }

            return false;
        }
        
        private void RaiseWindowForegroundedEvent(IntPtr data) => RaiseWindowForegrounded?.Invoke(this, new Tobii.EyeX.Interaction.TemporaryCommon.WindowForegroundedEventArgs(data));
    }
}
