/*
 * Base class for workers that close a popup window through gaze. A single dismiss interactor
 * covers the popup, and gaze entering or leaving it drives three timers. Gaze that stays long
 * enough marks the popup ready to close, and losing gaze in that state starts the close timer. The
 * close runs only if the window still exists, the gaze is on the tracked screen and the cursor is
 * not over the popup. A shared lock guards the interactor and state between queries and timer
 * callbacks, and AssignAgent must be called before the first GetInteractors call.
 */
using System;
using System.Reactive.Linq;
using System.Collections.Generic;
using System.Linq;

using Tobii.EyeX.Automation;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Core.Win32;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Interaction;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.ActionCenter
{
    internal abstract class PopupDismissWorker : DisposableBaseWithoutFinalizer
    {
        /// <summary>
        /// Guards _dismissInteractor and _currentState against concurrent use by interactor queries
        /// and timer callbacks.
        /// </summary>
        private readonly object _dismissInteractorLock = new object();
        private readonly EyeTrackingScreenManager _eyeTrackingScreenProvider;
        /// <summary>
        /// Agents whose interactors lying inside the dismiss area are copied into it. This may be
        /// null, and then no copies are made.
        /// </summary>
        private readonly IEnumerable<WindowInteractorAgent> _coveredAgents;
        private readonly IGazeManager _gazeManager;
        private readonly IUserSettings _userSettings;
        private readonly IWindowInfoManager _windowInfoManager;
        private readonly IThrottledInvoker _hasGazeTimer;
        private readonly IThrottledInvoker _closeTimer;
        private readonly IThrottledInvoker _keepOpenTimer;
        private readonly ICursorPositionManager _cursorPositionManager;

        /// <summary>
        /// Open until gaze has stayed for the configured time, then ReadyToClose; a refused close
        /// attempt sets it back to Open.
        /// </summary>
        private PopupState _currentState;
        private WindowsCoreInteractor _dismissInteractor;
        private WindowInteractorAgent _agent;

        protected PopupDismissWorker(IUserSettings userSettings,
                                     IWindowInfoManager windowInfoManager,
                                     IGazeManager gazeManager,
                                     IThrottledInvoker hasGazeInvoker,
                                     IThrottledInvoker closeInvoker,
                                     IThrottledInvoker keepOpenTimer,
                                     EyeTrackingScreenManager eyeTrackingScreenProvider,
                                     ICursorPositionManager cursorPositionManager, 
                                     IEnumerable<WindowInteractorAgent> coveredAgents)
        {
            _userSettings = userSettings;
            _windowInfoManager = windowInfoManager;
            _gazeManager = gazeManager;
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _coveredAgents = coveredAgents;
            _hasGazeTimer = hasGazeInvoker;
            _keepOpenTimer = keepOpenTimer;
            _closeTimer = closeInvoker;
            _cursorPositionManager = cursorPositionManager;
        }

        /// <summary>
        /// Set when the dismiss interactor is created. The subclasses' close and keep-open actions
        /// and the existence and cursor checks all read it.
        /// </summary>
        protected IntPtr WindowHandle { get; private set; }

        public List<WindowsCoreInteractor> GetInteractors(IntPtr windowHandle)
        {
            var lockTaken = false;
            // A non-blocking attempt: if a timer callback holds the lock, the caller gets an empty
            // list for this query instead of waiting.
            System.Threading.Monitor.TryEnter(_dismissInteractorLock, ref lockTaken);

            if (!lockTaken)
            {
                return new List<WindowsCoreInteractor>();
            }

            try
            {
                lock (_dismissInteractorLock)
                {
                    // Created once and reused until ClosePopup clears it, so a later windowHandle
                    // argument only affects the covered copies, not the dismiss interactor.
                    if (_dismissInteractor == null)
                        CreateDismissInteractor(windowHandle);

                    var interactors = new List<WindowsCoreInteractor> { _dismissInteractor };
                    // GetCoveredInteractors is lazy, so the copies are made here, while the lock
                    // is still held.
                    interactors.AddRange(GetCoveredInteractors(windowHandle));

                    return interactors;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(_dismissInteractorLock);
            }
        }

        public void AssignAgent(WindowInteractorAgent agent)
        {
            _agent = agent;
        }

        protected abstract void CloseAction();

        protected abstract void KeepOpenAction();

        protected override void DisposeManagedResources()
        {
            _hasGazeTimer?.Dispose();
            _closeTimer?.Dispose();
            _keepOpenTimer?.Dispose();
        }

        protected abstract Rectangle TransformDismissArea(Rectangle rect);

        protected virtual void HasGazeChanged(bool hasGaze)
        {
            this.LogDebug($"HasGazeChanged hasGaze:{hasGaze}");
            lock (_dismissInteractorLock)
            {
                if (hasGaze)
                {
                    // Gaze back on the popup cancels a pending close. The has-gaze timer marks the
                    // popup ready after the configured time, and the keep-open action first runs
                    // after 100 ms.
                    _closeTimer.Reset();
                    _hasGazeTimer.Trigger(OnHasGazeTimerComplete, _userSettings.WindowsCore.ActionCenter.PopupHasGazeReadyToCloseTimeoutMs);
                    _keepOpenTimer.Trigger(OnKeepOpenTimer, 100);
                }
                else
                {
                    // Losing gaze stops both timers, so ReadyToClose is reached only through
                    // unbroken gaze. The close timer starts only if that state was already
                    // reached, using the dismiss timeout from settings.
                    _hasGazeTimer.Reset();
                    _keepOpenTimer.Reset();

                    if (_currentState == PopupState.ReadyToClose)
                        _closeTimer.Trigger(ClosePopup, _userSettings.WindowsCore.ActionCenter.Dismiss.Timeout);
                }
            }
        }

        private void CreateDismissInteractor(IntPtr windowHandle)
        {
            // Requires AssignAgent to have been called, since the interactor is created through
            // the agent.
            WindowHandle = windowHandle;

            var rect = _windowInfoManager.GetWindowInfo(windowHandle).Rect;
            // Subclasses decide how far the gaze area extends beyond the window rectangle.
            rect = TransformDismissArea(rect);

            _currentState = PopupState.Open;
            _dismissInteractor = _agent.CreateInteractor(rect, windowHandle);
            // Gaze entering and leaving the interactor both go to HasGazeChanged, which drives the
            // timers.
            _dismissInteractor.AddBehavior(new GazeAwareBehavior()
                .HasGaze(() => HasGazeChanged(true))
                .LostGaze(() => HasGazeChanged(false)));
        }

        private IEnumerable<WindowsCoreInteractor> GetCoveredInteractors(IntPtr windowHandle)
        {
            if (_coveredAgents is null)
                yield break;

            foreach (var coveredAgent in _coveredAgents)
            {
                var interactors = coveredAgent.Interactors;

                if (interactors is null)
                    continue;

                // Only interactors whose bounds lie entirely inside the dismiss interactor are
                // kept, sorted from left to right.
                var coveredInteractor = interactors
                    .Where(t => _dismissInteractor.Bounds.Contains(t.Bounds))
                    .OrderBy(t => t.Bounds.X)
                    .ToList();

                foreach (var interactor in coveredInteractor)
                {
                    // Each copy keeps the original id and bounds but is attached to the popup
                    // window and parented to the dismiss interactor. It also shares the original's
                    // behavior objects.
                    var interactorCopy = _agent.CreateInteractor(interactor.Bounds, windowHandle, interactor.Id);
                    interactorCopy.SetParentId(_dismissInteractor.Id);
                    interactor.Behaviors.ForEach(t => interactorCopy.AddBehavior(t));

                    yield return interactorCopy;
                }
            }
        }

        private void ClosePopup()
        {
            this.LogDebug("Try closing popup");

            lock (_dismissInteractorLock)
            {
                // The window has no automation children any more, or could not be queried, so the
                // popup is treated as gone. The timers stop and the interactor is dropped, so the
                // next query builds a new one.
                if (!CheckInteractorExists())
                {
                    _hasGazeTimer.Reset();
                    _closeTimer.Reset();
                    _keepOpenTimer.Reset();
                    _dismissInteractor = null;
                    return;
                }

                // After closing, the interactor is dropped so that a new popup gets a fresh one.
                if (CheckIfUserLooksAtMonitor() && !CheckIfCursorIsOverPopup())
                {
                    this.LogDebug("Close the popup");
                    CloseAction();
                    _hasGazeTimer.Reset();
                    _closeTimer.Reset();
                    _keepOpenTimer.Reset();
                    _dismissInteractor = null;
                    return;
                }

                this.LogDebug("User does not look at the monitor or the cursor is over the popup, thus does not close it.");
                // The close was refused, so the state returns to Open and gaze must dwell again
                // before the next close.
                _currentState = PopupState.Open;
            }
        }

        private bool CheckIfUserLooksAtMonitor()
        {
            var lastLightlyFiltered = _gazeManager.LastLightlyFiltered;

            // The last lightly filtered gaze point must be valid and, once converted to screen
            // space with the tracked screen's device bounds, must fall on the tracked screen.
            return _gazeManager.IsValid(lastLightlyFiltered) && _eyeTrackingScreenProvider.TrackedScreenContainsPoint(lastLightlyFiltered.ToScreenSpace(_eyeTrackingScreenProvider.TrackedScreen().DeviceBounds));
        }

        private bool CheckIfCursorIsOverPopup()
        {
            var cursorPosition = _cursorPositionManager.CurrentPosition;
            var windowRect = _windowInfoManager.GetWindowInfo(WindowHandle).Rect;

            // Edges are excluded. For a window at X 100 with width 200, a cursor at X 100 or 300
            // is not over it, while one at 150 is. A missing cursor position counts as not over.
            return cursorPosition.HasValue && (cursorPosition.Value.X > windowRect.X && cursorPosition.Value.X < windowRect.X + windowRect.Width && cursorPosition.Value.Y > windowRect.Y && cursorPosition.Value.Y < windowRect.Y + windowRect.Height);
        }

        private bool CheckInteractorExists()
        {
            try
            {
                // Any exception during the automation lookup is treated as the window no longer
                // existing.
                return AutomationElementWrapper.FromHandle(WindowHandle).FindFirst(TreeScope.Children, Condition.TrueCondition) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void OnHasGazeTimerComplete()
        {
            this.LogDebug("The popup can be closed.");
            _currentState = PopupState.ReadyToClose;
        }

        private void OnKeepOpenTimer()
        {
            this.LogDebug("User looks at the popup, keep it open.");
            KeepOpenAction();
            // Re-arms itself every 4000 ms, so the keep-open action repeats until losing gaze
            // resets this timer.
            _keepOpenTimer.Trigger(OnKeepOpenTimer, 4000);
        }
    }

    internal enum PopupState
    {
        Open,
        ReadyToClose
    }
}
