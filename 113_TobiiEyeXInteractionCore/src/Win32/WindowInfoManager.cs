/*
 * Caches per-window information in a concurrent map keyed by handle. Each entry, a watcher, has a
 * one-shot timer that re-reads the window through IWindowInfoFactory. The first lookup of a handle
 * creates its watcher, and later lookups are served from the cache and reset the idle counter. A
 * check that finds no change reschedules itself with a growing delay. A watcher is disposed and
 * removed, and WindowChanged is raised, when the window can't be read, its info differs, or ten
 * checks pass without a lookup. Class name and parent are fetched lazily and kept for the
 * watcher's lifetime.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Tobii.EyeX.Interaction.Core.Win32
{
    public class WindowInfoManager : IWindowInfoManager
    {
        private class WindowWatcher : IDisposable
        {
            public IntPtr WindowHandle { get; set; }

            public int ProcessId { get; set; }

            public WindowInfo WindowInfo { get; set; }

            public Timer UpdateTimer { get; set; }

            public string ClassName { get; set; }

            public IntPtr? Parent { get; set; }

            /// <summary>
            /// Counts timer checks since the last lookup: GetWindowWatcher resets it to 0, and each
            /// check adds one.
            /// </summary>
            public int ChecksWithoutRequests { get; set; }

            public void Dispose()
            {
                if (UpdateTimer != null)
                {
                    // An infinite due time stops further callbacks; a callback already running
                    // still completes.
                    UpdateTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan); // Stop the timer
                }
            }
        }

        private const int BasePollIntervalMs = 200;
        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(BasePollIntervalMs);

        /// <summary>
        /// The empty default handler lets the event be raised without a null check when no one has
        /// subscribed.
        /// </summary>
        public event EventHandler<WindowChangedEventArgs> WindowChanged = (sender, args) => { };

        private readonly IWindowInfoFactory _windowInfoFactory;

        /// <summary>
        /// Concurrent because lookups and thread-pool timer callbacks add and remove entries at the
        /// same time.
        /// </summary>
        private readonly ConcurrentDictionary<IntPtr, WindowWatcher> _watchers = new ConcurrentDictionary<IntPtr, WindowWatcher>();

        public WindowInfoManager(IWindowInfoFactory windowInfoFactory)
        {
            _windowInfoFactory = windowInfoFactory;
        }

        public int GetWindowProcessId(IntPtr windowHandle)
        {
            var watcher = GetWindowWatcher(windowHandle);
            if (watcher == null)
            {
                // 0 means the window could not be read, so no watcher exists.
                return 0;
            }
            return watcher.ProcessId;
        }

        public WindowInfo GetWindowInfo(IntPtr windowHandle)
        {
            var watcher = GetWindowWatcher(windowHandle);
            if (watcher == null)
            {
                return null;
            }
            return watcher.WindowInfo;
        }

        public string GetWindowClassName(IntPtr windowHandle)
        {
            var watcher = GetWindowWatcher(windowHandle);
            if (watcher == null)
            {
                return null;
            }
            // Read once per watcher; after invalidation, a new watcher reads it again.
            if (watcher.ClassName == null)
            {
                watcher.ClassName = _windowInfoFactory.GetWindowClassName(watcher.WindowHandle);
            }
            return watcher.ClassName;
        }

        public IntPtr GetWindowParent(IntPtr windowHandle)
        {
            var watcher = GetWindowWatcher(windowHandle);
            if (watcher == null)
            {
                return IntPtr.Zero;
            }
            // Nullable, so that a cached IntPtr.Zero (no parent) can be told apart from a value
            // not yet read.
            if (watcher.Parent == null)
            {
                watcher.Parent = _windowInfoFactory.GetWindowParent(watcher.WindowHandle);
            }
            return watcher.Parent.GetValueOrDefault();
        }

        private WindowWatcher GetWindowWatcher(IntPtr windowHandle)
        {
            WindowWatcher watcher;
            if (_watchers.TryGetValue(windowHandle, out watcher))
            {
                // Each lookup of a cached window pushes back its idle eviction.
                watcher.ChecksWithoutRequests = 0;

                return watcher;
            }

            // On a miss the factory is queried. A null result caches nothing, so the next call for
            // that handle queries again.
            var processId = _windowInfoFactory.GetWindowProcessId(windowHandle);
            var windowInfo = _windowInfoFactory.GetWindowInfo(windowHandle, processId);
            if (windowInfo == null)
            {
                return null;
            }

            var created = CreateWatcher(windowHandle, processId, windowInfo);
            // If another thread added a watcher first, that one is kept and ours is disposed to
            // stop its timer.
            watcher = _watchers.GetOrAdd(windowHandle, created);
            if (!ReferenceEquals(watcher, created))
            {
                created.Dispose();
            }

            return watcher;
        }

        private WindowWatcher CreateWatcher(IntPtr windowHandle, int processId, WindowInfo windowInfo)
        {
            var result = new WindowWatcher
            {
                WindowHandle = windowHandle,
                ProcessId = processId,
                WindowInfo = windowInfo
            };
            // The timer is one-shot, due in 200 ms with no period; the callback reschedules it.
            result.UpdateTimer = new Timer(WindowCheckCallback, result, PollInterval, Timeout.InfiniteTimeSpan);

            return result;
        }

        private void WindowCheckCallback(object state)
        {
            var watcher = (WindowWatcher)state;

            var newWindowInfo = _windowInfoFactory.GetWindowInfo(watcher.WindowHandle, watcher.ProcessId);

            var timer = watcher.UpdateTimer;

            watcher.ChecksWithoutRequests++;

            var invalidated = newWindowInfo == null ||
                              !newWindowInfo.Equals(watcher.WindowInfo) || 
                              watcher.ChecksWithoutRequests >= 10;

            if (invalidated)
            {
                // The handle is saved because TryRemove overwrites watcher, which becomes null if
                // the entry is already gone.
                var windowHandle = watcher.WindowHandle;

                // The timer is stopped before removal and before the event, so handlers that look
                // the window up again get a fresh watcher with current info.
                watcher.Dispose();

                _watchers.TryRemove(watcher.WindowHandle, out watcher);

                WindowChanged(this, new WindowChangedEventArgs { WindowHandle = windowHandle });
            }
            else
            {
                // The delay is 200 + 50 × count: 250 ms after the first idle check, up to 650 ms
                // after the ninth. The tenth idle check evicts, so an unqueried window is dropped
                // after about 200 + 1800 + 2250 = 4250 ms.
                timer.Change(TimeSpan.FromMilliseconds(BasePollIntervalMs + watcher.ChecksWithoutRequests * 50), Timeout.InfiniteTimeSpan);
            }
        }
    }
}
