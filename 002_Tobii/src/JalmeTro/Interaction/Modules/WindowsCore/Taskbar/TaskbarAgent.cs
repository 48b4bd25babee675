/*
 * Supplies interactors for the taskbar on the primary screen. It looks up the tray window, the
 * task-list thumbnail window and the notification overflow window, and searches only when all
 * three handles are known. Each search that touches those windows starts the TaskbarWorker if it
 * is stopped, refills a shared cache from it and filters by rectangle. A debounced StopAgent then
 * halts the worker and empties the cache once searches stop for about 500 ms. Display changes
 * trigger a fresh handle lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.JalmeTro.Interaction.Core.States;
using Tobii.Interaction;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.JalmeTro.Interaction.Core.Utils;
using Tobii.JalmeTro.Interaction.Core.Win32;
using Tobii.JalmeTro.Interaction.Settings.Configuration;
using Tobii.JalmeTro.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.JalmeTro.Interaction.Modules.WindowsCore.Taskbar
{
    internal class TaskbarAgent : WindowInteractorAgent
    {
        private readonly User32Facade _user32;
        private readonly TaskbarWorker _taskbarWorker;
        private readonly IThrottledInvoker _delayInvoker;
        private readonly TimeSpan _delayTillIdleState = TimeSpan.FromMilliseconds(500);
        private readonly EyeTrackingScreenManager _screenManager;
        private readonly Common.ITouchpadManager _touchpadManager;
        private readonly IWindowInformation _windowInformation;

        private IntPtr _shellTrayHwnd;
        private IntPtr _taskListThumbnailHwnd;
        private IntPtr _notifyIconWindowHwnd;

        private List<IntPtr> _taskbarHwnds = new List<IntPtr>();

        private readonly List<WindowsCoreInteractor> _elementsCache = new List<WindowsCoreInteractor>();

        public TaskbarAgent(User32Facade user32, TaskbarWorker taskbarWorker, IThrottledInvoker delayInvoker
            , EyeTrackingScreenManager screenManager, Common.ITouchpadManager touchpadManager
            , IWindowInformation windowInformation)
            : base("TaskbarAgent")
        {
            _user32 = user32;
            _taskbarWorker = taskbarWorker;
            _delayInvoker = delayInvoker;
            _screenManager = screenManager;
            _touchpadManager = touchpadManager;
            _windowInformation = windowInformation;
            // The worker gets a back reference to this agent so it can create interactors through
            // it.
            _taskbarWorker.AssignAgent(this);
        }

        public override IEnumerable<WindowsCoreInteractor> Interactors
        {
            get { return _elementsCache; }
        }

        public override IntPtr WindowHandle
        {
            // Zero because the agent spans several taskbar windows; matching is done against the
            // handle list instead.
            get { return IntPtr.Zero; }
        }

        public override bool IsSuspended
        {
            // The agent is suspended whenever the touchpad manager does not need interactors.
            get { return !_touchpadManager.RequiresInteractors; }
        }

        public override IEnumerable<WindowsCoreInteractor> GetInteractorsInRectangle(IEnumerable<IntPtr> windowHandles, Rectangle searchRectangle)
        {
            // An empty handle list means the lookup has not yet succeeded; it is retried here, but
            // this call still returns nothing, so results appear from the next search on.
            if (!_taskbarHwnds.Any())
            {
                GetTaskbarListWindowHandles();
                return new List<WindowsCoreInteractor>();
            }

            // Searches over windows other than the three taskbar windows return empty without
            // touching the worker or the idle timer.
            var intersect = windowHandles.Intersect(_taskbarHwnds).ToList();
            if (!intersect.Any())
            {
                return new List<WindowsCoreInteractor>();
            }

            _delayInvoker.Reset();

            if (!_taskbarWorker.IsStarted)
            {
                _taskbarWorker.StartWorker(_shellTrayHwnd, _taskListThumbnailHwnd, _notifyIconWindowHwnd);
            }

            // StartWorker may leave the worker stopped, so IsStarted is checked again before
            // relying on it.
            if (!_taskbarWorker.IsStarted)
            {
                return new List<WindowsCoreInteractor>();
            }

            // tell the worker which parts of the taskbar to search
            _taskbarWorker.SearchForThumbnails = windowHandles.Contains(_taskListThumbnailHwnd) || windowHandles.Contains(_shellTrayHwnd);
            _taskbarWorker.SearchForNotifyIcon = windowHandles.Contains(_notifyIconWindowHwnd);
            
            // The cache is replaced on every search, so GetInteractorById only sees interactors
            // from the latest search.
            _elementsCache.Clear();

            var interactors = _taskbarWorker.GetInteractors();
            if (interactors != null)
            {
                _elementsCache.AddRange(interactors);
            }

            // Debounce restarts the countdown on each search. Milliseconds is only the millisecond
            // component, which equals the whole span while it stays under one second, as 500 does.
            _delayInvoker.Trigger(StopAgent, _delayTillIdleState.Milliseconds, TriggerMethod.Debounce);

            if (_elementsCache.Any())
            {
                // The cache keeps every worker interactor; only the returned list is cut down to
                // those whose bounds intersect the search rectangle.
                return _elementsCache.Where(t => t.Bounds.IntersectsWith(searchRectangle)).ToList();
            }

            return new List<WindowsCoreInteractor>();
        }

        public override WindowsCoreInteractor GetInteractorById(string id)
        {
            // We search in cache elements and check if there is already the searched element.
            // Only in case we find nothing, we go to the worker interactors - those are only present when the taskbar is highlighted.
            WindowsCoreInteractor elem = _elementsCache.FirstOrDefault(t => t.Id == id);
            // Falls back to the worker's highlighted interactor, which may be null.
            return elem ?? _taskbarWorker.HighlightedInteractor;
        }

        public override void OnProcessAgentRegistered(int processId)
        {
            GetTaskbarListWindowHandles();
            // Handles are refreshed on display changes so a moved or re-created taskbar is found
            // again.
            _screenManager.DisplaySettingsChanged += ScreenManagerTrackedScreenBoundsChanged;
        }

        public override void OnProcessAgentUnregistered(int processId)
        {
            // Stops the worker and clears the cache; the debounced stop may still fire later,
            // which repeats the same work.
            StopAgent();
            // Detached only here, so handles are still refreshed on display changes after an idle
            // stop.
            _screenManager.DisplaySettingsChanged -= ScreenManagerTrackedScreenBoundsChanged;
        }

        protected override void DisposeManagedResources()
        {
            _delayInvoker?.Dispose();
        }

        private void StopAgent()
        {
            _taskbarWorker.StopWorker();
            _elementsCache.Clear();
        }

        private void ScreenManagerTrackedScreenBoundsChanged(object sender, EventArgs e)
        {
            GetTaskbarListWindowHandles();
        }

        private void GetTaskbarListWindowHandles()
        {
            // The taskbar is only looked for when the tracked screen is the primary one.
            if (_screenManager.TrackedScreen().IsPrimaryScreen)
            {
                // Cleared first, so any failed step below leaves the list empty and the next
                // search retries the lookup.
                _taskbarHwnds = new List<IntPtr>();

                _shellTrayHwnd = _user32.FindWindow("Shell_TrayWnd", null);
                if (_shellTrayHwnd == IntPtr.Zero)
                {
                    return;
                }

                _taskListThumbnailHwnd = IntPtr.Zero;
                _user32.EnumWindows((hwnd, lParam) =>
                {
                    if ("TaskListThumbnailWnd" == _windowInformation.GetWindowClassName(hwnd))
                    {
                        var taskListThumbnailRect = new Win32Rect();
                        _user32.GetWindowRect(hwnd, ref taskListThumbnailRect);
                        var taskListThumbnailMicrowindow = new Rectangle(taskListThumbnailRect);
                        // it might be that there are multiple TaskListThumbnailWnd's as this window class
                        // is also used for the Skype mini window - So we need to check if we are on the right screen
                        if (_screenManager.TrackedScreen().DeviceBounds.Contains(taskListThumbnailMicrowindow.Center))
                        {
                            _taskListThumbnailHwnd = hwnd;
                        }
                    }
                    // Returning false ends EnumWindows once a matching window on the tracked
                    // screen has been stored.
                    return _taskListThumbnailHwnd == IntPtr.Zero;
                }, IntPtr.Zero);

                if (_taskListThumbnailHwnd == IntPtr.Zero)
                {
                    return;
                }

                _notifyIconWindowHwnd = _user32.FindWindow("NotifyIconOverflowWindow", null);
                if (_notifyIconWindowHwnd == IntPtr.Zero)
                {
                    return;
                }

                // Set only after all three handles are non-zero, so a non-empty list always holds
                // three valid handles.
                _taskbarHwnds = new List<IntPtr>
                {
                    _shellTrayHwnd,
                    _taskListThumbnailHwnd,
                    _notifyIconWindowHwnd
                };
            }
            else
            {
                // no taskbar on secondary screens - so stop worker in case it ran
                _taskbarWorker.StopWorker();
                // Emptying the list makes GetInteractorsInRectangle return nothing and keep
                // retrying the lookup.
                _taskbarHwnds = new List<IntPtr>();
            }
        }
    }
}
