using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tobii.EyeX.Automation;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.Utils.Threading;
using Tobii.EyeX.Interaction.Core.WindowsEvents;
using Tobii.EyeX.Interaction.Modules.WindowsCore.Common;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Input.EventArguments;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.TaskSwitch
{
    /// <summary>
    /// Gaze focus in a Windows task switcher (Alt+Tab, Snap Assist): when the switcher's shortcut is pressed, the
    /// next window that comes to the foreground is taken as the switcher; its tiles become interactors of the
    /// worker's agent, and the tile the user looks at gets the switcher's selection. The switcher is let go when
    /// another window comes to the foreground or the watch times out.
    /// </summary>
    internal abstract class TaskSwitchWorker : RunnableBase
    {
        /// <summary>
        /// How long the worker waits for the switcher to come to the foreground after the shortcut.
        /// </summary>
        private const int SwitcherAppearTimeoutMs = 2000;

        private readonly WinEventWatcher _winEventWatcher;
        private readonly IInputEngine _inputEngine;
        private readonly IWindowsCoreHighlightDisplay _display;
        private readonly IThreadDispatcher _dispatcher;
        private readonly IThrottledInvoker _resumeChangeFocusInvoker;
        private readonly IThrottledInvoker _unsubscribeFromWinEventsInvoker;
        private readonly object _lock = new object();
        private List<KeyInputTriggerBase> _shortcutTriggers = new List<KeyInputTriggerBase>();
        private KeyInputTriggerBase _activationTrigger;
        private IDisposable _winEventsSubscription;
        private WindowInteractorAgent _agent;
        private List<WindowsCoreInteractor> _taskSwitchElements = new List<WindowsCoreInteractor>();
        private DateTime _interactionStartTime;
        private bool _isChangeFocusSuppressed;

        protected TaskSwitchWorker(WinEventWatcher winEventWatcher,
            IInputEngine inputEngine,
            IWindowsCoreHighlightDisplay display,
            IThreadDispatcherPool dispatcherPool,
            User32Facade user32,
            IThrottledInvoker resumeChangeFocusInvoker,
            IThrottledInvoker unsubscribeFromWinEventsInvoker,
            IMouseFactory mouseFactory,
            ICursorPositionManager cpm)
            : base(null)
        {
            _winEventWatcher = winEventWatcher;
            _inputEngine = inputEngine;
            _display = display;
            _dispatcher = dispatcherPool.GetDispatcher();
            _resumeChangeFocusInvoker = resumeChangeFocusInvoker;
            _unsubscribeFromWinEventsInvoker = unsubscribeFromWinEventsInvoker;
        }

        /// <summary>
        /// The switcher window while it is open, else zero.
        /// </summary>
        public IntPtr SwitcherWindowHandle { get; private set; }

        public IEnumerable<WindowsCoreInteractor> TaskSwitchElements
        {
            get
            {
                lock (_lock)
                {
                    return _taskSwitchElements;
                }
            }
        }

        protected WindowsCoreInteractor FocusedInteractor { get; private set; }

        protected abstract bool IsWindowsHighlightEnabled { get; }
        protected abstract int DelayBeforeStartInteractionTime { get; }
        protected abstract CacheRequest CacheRequest { get; }
        protected abstract bool HasCustomActivationBehavior { get; }
        protected abstract int GazeAwareTimespan { get; }
        protected abstract int ResumeChangeFocusTime { get; }

        protected abstract bool HasGazeAwareBehavior(WindowsCoreInteractor taskSwitchInteractor);
        protected abstract bool HasTentativeFocusBehavior(WindowsCoreInteractor taskSwitchInteractor);
        protected abstract void EnableHighlights();
        protected abstract void OnActivateKeyTriggered();
        protected abstract void CloseTileAction();
        protected abstract KeyInputTriggerBase InitActivationTrigger();
        protected abstract void RecordStatistics();

        public void AssignAgent(WindowInteractorAgent agent)
        {
            _agent = agent;
        }

        /// <summary>
        /// The shortcuts (e.g. "ALT+Tab") that open the switcher.
        /// </summary>
        protected void InitShortcuts(params string[] shortcuts)
        {
            _shortcutTriggers = shortcuts.Select(t => new ShortcutData(t).CreateTrigger(ButtonState.Down)).ToList();
        }

        /// <summary>
        /// Keeps the selection where the user moved it (touchpad, keys) for ResumeChangeFocusTime.
        /// </summary>
        protected void SupressGazeChangeFocus()
        {
            _isChangeFocusSuppressed = true;
            _resumeChangeFocusInvoker.Trigger(() => _isChangeFocusSuppressed = false, ResumeChangeFocusTime);
        }

        protected override Task OnRun()
        {
            _activationTrigger = HasCustomActivationBehavior ? InitActivationTrigger() : null;
            _inputEngine.InputHistoryUpdated += OnInputHistoryUpdated;
            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            _inputEngine.InputHistoryUpdated -= OnInputHistoryUpdated;
            _unsubscribeFromWinEventsInvoker.Reset();
            StopWatching();
            return Task.CompletedTask;
        }

        private void OnInputHistoryUpdated(object sender, InputHistoryEventArgs e)
        {
            if (_shortcutTriggers.Count(t => t.Update(e.History)) > 0)
            {
                StartWatching();
            }

            if (_activationTrigger != null && SwitcherWindowHandle != IntPtr.Zero && _activationTrigger.Update(e.History))
            {
                OnActivateKeyTriggered();
            }
        }

        private void StartWatching()
        {
            lock (_lock)
            {
                if (_winEventsSubscription == null)
                {
                    _winEventsSubscription = _winEventWatcher.Observable
                        .Subscribe(data => _dispatcher.Invoke(() => OnWinEvent(data)));
                }
            }

            // The switcher must appear in time; once it is open, only the next foreground change lets it go.
            _unsubscribeFromWinEventsInvoker.Trigger(() =>
            {
                if (SwitcherWindowHandle == IntPtr.Zero)
                {
                    StopWatching();
                }
            }, SwitcherAppearTimeoutMs);
        }

        private void OnWinEvent(WinEventData data)
        {
            if (data.WinEventTypeId != WinEventWatcher.WinEventType.SystemForeground || !data.IsRootWindow)
            {
                return;
            }

            if (SwitcherWindowHandle == IntPtr.Zero)
            {
                OpenSwitcher(data.WindowHandle);
            }
            else if (data.WindowHandle != SwitcherWindowHandle)
            {
                // A window was chosen (or the switcher closed): the gaze selection, if any, was used.
                if (FocusedInteractor != null)
                {
                    RecordStatistics();
                }

                StopWatching();
            }
        }

        private void OpenSwitcher(IntPtr windowHandle)
        {
            var switcher = AutomationElementWrapper.FromHandle(windowHandle);
            if (switcher == null || _agent == null)
            {
                return;
            }

            var tiles = switcher.FindAllWithCaching(TreeScope.Descendants,
                new PropertyCondition(AutomationElementWrapper.ControlTypeProperty, ControlType.ListItem), CacheRequest);

            var interactors = new List<WindowsCoreInteractor>();
            foreach (AutomationElementWrapper tile in tiles)
            {
                var interactor = _agent.CreateInteractor(new Tobii.Tech.NETCommon.Mathematics.Rectangle(tile.Cached.BoundingRectangle),
                    windowHandle, string.Join("-", tile.GetRuntimeId()), tile);
                AddBehaviors(interactor);
                interactors.Add(interactor);
            }

            lock (_lock)
            {
                SwitcherWindowHandle = windowHandle;
                _taskSwitchElements = interactors;
            }

            _interactionStartTime = DateTime.UtcNow.AddMilliseconds(DelayBeforeStartInteractionTime);
            if (IsWindowsHighlightEnabled)
            {
                EnableHighlights();
            }
        }

        private void AddBehaviors(WindowsCoreInteractor interactor)
        {
            if (HasTentativeFocusBehavior(interactor))
            {
                interactor.AddBehavior(new ActivatableBehavior(true).HasTentativeFocus(OnGazedTile));
            }

            if (HasGazeAwareBehavior(interactor))
            {
                interactor.AddBehavior(new GazeAwareBehavior(GazeAwareMode.Enabled, TimeSpan.FromMilliseconds(GazeAwareTimespan)).HasGaze(OnGazedTile));
            }
        }

        /// <summary>
        /// Moves the switcher's selection to the tile the user looks at, unless the interaction has not started yet
        /// or the user moved the selection by other means a moment ago.
        /// </summary>
        private void OnGazedTile(string interactorId)
        {
            if (_isChangeFocusSuppressed || DateTime.UtcNow < _interactionStartTime)
            {
                return;
            }

            var interactor = TaskSwitchElements.FirstOrDefault(t => t.Id == interactorId);
            if (interactor == null || interactor == FocusedInteractor)
            {
                return;
            }

            _dispatcher.Invoke(() =>
            {
                try
                {
                    interactor.AutomationElement.SetFocus();
                }
                catch (ElementNotAvailableException)
                {
                    return;
                }

                var previous = FocusedInteractor;
                FocusedInteractor = interactor;
                if (previous != null)
                {
                    _display.Unhighlight(previous);
                }

                _display.Highlight(new[] { interactor });
            });
        }

        private void StopWatching()
        {
            lock (_lock)
            {
                _winEventsSubscription?.Dispose();
                _winEventsSubscription = null;
                SwitcherWindowHandle = IntPtr.Zero;
                _taskSwitchElements = new List<WindowsCoreInteractor>();
            }

            if (FocusedInteractor != null)
            {
                _display.Unhighlight(FocusedInteractor);
                FocusedInteractor = null;
            }
        }
    }
}
