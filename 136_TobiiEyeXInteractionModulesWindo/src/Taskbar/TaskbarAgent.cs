/*
 * Supplies gaze interactors for the taskbar, but only while the tracked screen is the primary one.
 * On registration it looks up three taskbar windows, and it looks them up again on each display
 * change. A query that names one of those windows starts the TaskbarWorker if needed, copies the
 * worker's interactors into a cache and filters them by the search rectangle. A throttled timer is
 * pushed forward by every query; once queries stop, it stops the worker and empties the cache.
 */
namespace Tobii.EyeX.Interaction.Modules.WindowsCore.Taskbar
{
    using System.Collections.Generic;
    using System.Linq;
    using Foundation.States;
    using Tobii.Tech.NETCommon.Mathematics;
    using Core.Utils;
    using Tobii.Interaction;
    using Common;
    using System;
    using Foundation;
    using Core;
    using Tobii.Interaction.Framework;
    using Tobii.EyeX.Interaction.TemporaryCommon;
    using Tobii.Tech.NETCommon.Interop;
    using Tobii.Tech.NETCommon.Timing;

    internal class TaskbarAgent : WindowInteractorAgent
    {
        /// <summary>
        /// Each query restarts this idle period. For example, queries at 0, 200 and 400 ms lead
        /// StopAgent to run at about 900 ms.
        /// </summary>
        private const int DelayTillIdleState = 500; // ms

        private readonly User32Facade _user32;
        private readonly TaskbarWorker _taskbarWorker;
        /// <summary>
        /// Schedules StopAgent. GetInteractorsInRectangle resets and re-triggers it, and it is
        /// disposed with the agent.
        /// </summary>
        private readonly IThrottledInvoker _delayInvoker;
        private readonly EyeTrackingScreenManager _screenManager;
        private readonly ITouchpadManager _touchpadManager;
        private readonly IWindowInformation _windowInformation;
        /// <summary>
        /// The tray window, the thumbnail list on the tracked screen and the overflow icon window.
        /// GetTaskbarListWindowHandles fills them, and they are handed to the worker when it
        /// starts.
        /// </summary>
        private IntPtr _shellTrayHwnd;
        private IntPtr _taskListThumbnailHwnd;
        private IntPtr _notifyIconWindowHwnd;

        /// <summary>
        /// One agent is used for 3 window handles.
        /// </summary>
        private List<IntPtr> _taskbarHwnds = new List<IntPtr>();
        /// <summary>
        /// Interactors from the last query that reached the worker. It is cleared before each
        /// refill and when the agent stops, and GetInteractorById searches it.
        /// </summary>
        private readonly List<WindowsCoreInteractor> _elementsCache = new List<WindowsCoreInteractor>();
        
        public TaskbarAgent(User32Facade user32, TaskbarWorker taskbarWorker, IThrottledInvoker delayInvoker,
            EyeTrackingScreenManager screenManager, ITouchpadManager touchpadManager, IWindowInformation windowInformation) : base("TaskbarAgent")
        {
            _user32 = user32;
            _taskbarWorker = taskbarWorker;
            _delayInvoker = delayInvoker;
            _screenManager = screenManager;
            _touchpadManager = touchpadManager;
            _windowInformation = windowInformation;
            _taskbarWorker.AssignAgent(this);
        }

        public override IEnumerable<WindowsCoreInteractor> Interactors => _elementsCache;

        public override IntPtr WindowHandle => IntPtr.Zero;

        public override bool IsSuspended => !_touchpadManager.RequiresInteractors;

        public override IEnumerable<WindowsCoreInteractor> GetInteractorsInRectangle(IEnumerable<IntPtr> windowHandles,
            Rectangle searchRectangle)
        {
            // When no handles are known, discovery is attempted and this query returns nothing. A
            // later query uses the handles if discovery succeeded.
            if (!_taskbarHwnds.Any())
            {
                GetTaskbarListWindowHandles();
                return new List<WindowsCoreInteractor>();
            }

            // make sure the query match one of our handle
            if (!windowHandles.Intersect(_taskbarHwnds).Any())
            {
                return new List<WindowsCoreInteractor>();
            }

            // queried, push laziness timer
            _delayInvoker.Reset();

            // start on demand
            if (!_taskbarWorker.IsStarted)
            {
                _taskbarWorker.StartWorker(_shellTrayHwnd, _taskListThumbnailHwnd, _notifyIconWindowHwnd);
            }

            // StartWorker may leave the worker stopped, so the state is checked again before the
            // worker is used.
            if (!_taskbarWorker.IsStarted)
            {
                return new List<WindowsCoreInteractor>();
            }

            // Thumbnails are wanted when the query names the thumbnail list or the tray window.
            // Notification icons are wanted only when it names the overflow window.
            _taskbarWorker.SearchForThumbnails = windowHandles.Contains(_taskListThumbnailHwnd) || windowHandles.Contains(_shellTrayHwnd);
            _taskbarWorker.SearchForNotifyIcon = windowHandles.Contains(_notifyIconWindowHwnd);
            _elementsCache.Clear();

            //Get the elements from the worker, which has been invoked by the queries.
            var workerInteractors = _taskbarWorker.GetInteractors();
            if (workerInteractors != null)
            {
                _elementsCache.AddRange(workerInteractors);
            }

            //Stops worker after half a second since we don't need to retrive new interactors after this.
            _delayInvoker.Trigger(StopAgent, DelayTillIdleState, TriggerMethod.ResetTimer);

            if (_elementsCache.Any())
            {
                // Returns a new list holding only the interactors whose bounds intersect the
                // search rectangle; the cache keeps them all.
                return _elementsCache.Where(t => t.Bounds.IntersectsWith(searchRectangle)).ToList();
            }

            return new List<WindowsCoreInteractor>();
        }

        public override WindowsCoreInteractor GetInteractorById(string id)
        {
            // When the id is not in the cache, for example after an idle stop cleared it, this
            // falls back to the worker's highlighted interactor.
            return _elementsCache.FirstOrDefault(t => t.Id == id) ?? _taskbarWorker.HighlightedInteractor;
        }

        public override void OnProcessAgentRegistered(int processId)
        {
            GetTaskbarListWindowHandles();

            // Subscribed here and removed on unregistration. Each registration therefore needs one
            // matching unregistration, or the handler is attached twice.
            _screenManager.DisplaySettingsChanged += ScreenManagerTrackedScreenBoundsChanged;
        }

        public override void OnProcessAgentUnregistered(int processId)
        {
            StopAgent();
            _screenManager.DisplaySettingsChanged -= ScreenManagerTrackedScreenBoundsChanged;
        }

        protected override void DisposeManagedResources()
        {
            _delayInvoker?.Dispose();
        }

        #region Private methods
        /// <summary>
        /// Leaves the display-change handler attached, so after an idle stop handles are still
        /// refreshed on display changes.
        /// </summary>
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
            // On a non-primary tracked screen the worker is stopped and the list is emptied, so
            // every later query returns nothing.
            if (_screenManager.TrackedScreen().IsPrimaryScreen)
            {
                // Emptied first, so any failed lookup below leaves the list empty. The next query
                // then retries discovery.
                _taskbarHwnds = new List<IntPtr>();
                _shellTrayHwnd = _user32.FindWindow("Shell_TrayWnd", null);

                if (_shellTrayHwnd == IntPtr.Zero) return;

                _taskListThumbnailHwnd = IntPtr.Zero;
                // The taskListHwnd class name is the same for all monitors, we need to find the one corresponding to the tracked screen
                _user32.EnumWindows((hwnd, _) =>
                {
                    if (_windowInformation.GetWindowClassName(hwnd) == "TaskListThumbnailWnd")
                    {
                        Win32Rect taskListThumbnailRect = new Win32Rect();
                        _user32.GetWindowRect(hwnd, ref taskListThumbnailRect);
                        var taskListScreenRect = new Rectangle(taskListThumbnailRect);

                        if (_screenManager.TrackedScreen().DeviceBounds.Contains(taskListScreenRect.Center))
                        {
                            _taskListThumbnailHwnd = hwnd;
                        }
                    }

                    return _taskListThumbnailHwnd == IntPtr.Zero;
                }, IntPtr.Zero);

                if (_taskListThumbnailHwnd == IntPtr.Zero) return;

                _notifyIconWindowHwnd = _user32.FindWindow("NotifyIconOverflowWindow", null);

                if (_notifyIconWindowHwnd == IntPtr.Zero) return;

                // The list is filled only when all three windows were found.
                _taskbarHwnds = new List<IntPtr>
                {
                    _shellTrayHwnd,
                    _taskListThumbnailHwnd,
                    _notifyIconWindowHwnd
                };
            }
            else
            {
                _taskbarWorker.StopWorker();
                _taskbarHwnds = new List<IntPtr>();
            }
        }
        #endregion
    }
}
