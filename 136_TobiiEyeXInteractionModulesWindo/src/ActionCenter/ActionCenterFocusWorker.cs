/*
 * Builds gaze interactors for the Action Center's visible list items and focusable toggle buttons
 * through UI Automation, and moves keyboard focus and a highlight to the one the user looks at.
 * GetInteractors binds lazily to the window handle, hooks UI Automation and WinEvent invalidation
 * sources, and reuses its interactor list until something invalidates it. A repeating
 * window-existence check, key presses and cloak events clear the list and drop the highlight. The
 * flags and lists are shared between these callbacks under _interactorsLock and _highlightLock,
 * which OnTentativeFocus takes in that order. AssignAgent must be called before interactors are
 * built, because each interactor is created through the agent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using Tobii.EyeX.Automation;
using Tobii.EyeX.Interaction.Core.Utils.Threading;
using Tobii.EyeX.Interaction.Modules.WindowsCore.Common;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Core.WindowsEvents;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.EventArguments;
using Tobii.Tech.NETCommon.Input.Keyboard;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.ActionCenter
{
    internal class ActionCenterFocusWorker : DisposableBaseWithoutFinalizer
    {
        /// <summary>
        /// Class name that a cloak WinEvent must carry to count as the Action Center closing.
        /// </summary>
        private const string CoreWindowClassName = "Windows.UI.Core.CoreWindow";
        /// <summary>
        /// Process name used to find the shell host's process id, which filters the incoming
        /// WinEvents.
        /// </summary>
        private const string ShellExpHostName = "shellexperiencehost";
        private const string ToggleButtonClassName = "ToggleButton";
        /// <summary>
        /// Grace period after an invalidation during which the old list is still returned. For
        /// example, if the list is invalidated at t=0, a call at t=100 ms reuses it, while a call
        /// at t=200 ms rebuilds it.
        /// </summary>
        private const int MinInvalidateTimeMs = 150;
        private const int ThrottleTimeMs = 100;
        /// <summary>
        /// Interval of the existence poll, which is restarted on every GetInteractors call.
        /// </summary>
        private const int CheckExistWindowTimeMs = 300;
        /// <summary>
        /// Requests the bounding rectangle and class name up front, so interactor creation and
        /// AddMask can read them from Cached.
        /// </summary>
        private readonly CacheRequest _cacheRequest;
        private readonly IThrottledInvoker _lostFocusThrottle;
        private readonly IThrottledInvoker _checkWindowExists;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IUserSettings _userSettings;
        private readonly IWindowsCoreHighlightDisplay _display;
        private readonly IThreadDispatcher _disp;
        private readonly WinEventWatcher _winEventWatcher;
        private readonly object _interactorsLock = new object();
        private readonly object _subscribeLock = new object();
        private readonly object _highlightLock = new object();
        /// <summary>
        /// Handle currently bound; a non-zero value that differs from a new handle is treated as a
        /// shell host restart.
        /// </summary>
        private IntPtr _actionCenterHandle;
        private AutomationElementWrapper _actionCenterElement;
        private List<WindowsCoreInteractor> _actionCenterInteractors;
        private WindowsCoreInteractor _highlightInteractor;
        private IObservable<WinEventData> _invalidationEvents;
        private IDisposable _invalidationEventsSubscriber;
        /// <summary>
        /// Starts out invalid, so the first GetInteractors call always builds the list.
        /// </summary>
        private bool _invalidState = true;
        private IKeyboard _keyboard;
        /// <summary>
        /// Until this moment GetInteractors returns an empty list, which suppresses gaze focus
        /// right after typing.
        /// </summary>
        private DateTime _keyboardIgnoreTime = DateTime.MinValue;
        private int _shellExpHostProcessId;
        private bool _isSubscribed;
        /// <summary>
        /// Guards against scheduling the delayed unhighlight more than once per invalidation burst.
        /// </summary>
        private bool _unhighlightScheduled;
        private DateTime _invalidationTime;
        private WindowInteractorAgent _agent;

        /// <summary>
        /// Takes a dispatcher from the pool; UI Automation subscribe and unsubscribe calls run on
        /// it.
        /// </summary>
        public ActionCenterFocusWorker(IWindowsCoreHighlightDisplay display, WinEventWatcher winEventWatcher, IThreadDispatcherPool pool, IKeyboard keyboard, IUserSettings userSettings, IThrottledInvoker lostFocusThrottle, IThrottledInvoker checkWindowExists, IStatisticsRecorder statisticsRecorder)
        {
            _display = display;
            _disp = pool.GetDispatcher();
            _userSettings = userSettings;
            _keyboard = keyboard;
            _winEventWatcher = winEventWatcher;
            _lostFocusThrottle = lostFocusThrottle;
            _checkWindowExists = checkWindowExists;
            _statisticsRecorder = statisticsRecorder;
            _cacheRequest = new CacheRequest();
            _cacheRequest.Add(AutomationElementWrapper.BoundingRectangleProperty);
            _cacheRequest.Add(AutomationElementWrapper.ClassNameProperty);
        }

        /// <summary>
        /// Returns an empty list if the worker cannot bind, during the keyboard-ignore window, or
        /// on any exception. Otherwise it returns the cached list itself, the same object that
        /// later Clear calls empty, or a freshly built one.
        /// </summary>
        public List<WindowsCoreInteractor> GetInteractors(IntPtr actionCenterHandle, string parentId = null)
        {
            try
            {
                if (!PrepareWorker(actionCenterHandle))
                {
                    return new List<WindowsCoreInteractor>();
                }

                // Restarting the poll on each call keeps the check running only while interactors
                // are requested. OnCheckWindowExists then reschedules itself while the window
                // still has children.
                _checkWindowExists.Reset();
                _checkWindowExists.Trigger(OnCheckWindowExists, CheckExistWindowTimeMs);

                //Return empty while in ignored keyboard state
                if (DateTime.Now < _keyboardIgnoreTime)
                {
                    return  new List<WindowsCoreInteractor>();
                }

                lock (_interactorsLock)
                {
                    if (GetIsCacheValid())
                    {
                        return _actionCenterInteractors;
                    }

                    // Matches descendants that are on screen and enabled, and that are either list
                    // items or keyboard-focusable buttons of class ToggleButton.
                    var elements = _actionCenterElement.FindAllWithCaching(
                        TreeScope.Descendants,
                        new AndCondition(
                            new PropertyCondition(AutomationElementWrapper.IsOffscreenProperty, false),
                            new PropertyCondition(AutomationElementWrapper.IsEnabledProperty, true),
                            new OrCondition(
                                new PropertyCondition(AutomationElementWrapper.ControlTypeProperty, ControlType.ListItem),
                                new AndCondition(
                                    new PropertyCondition(AutomationElementWrapper.ControlTypeProperty, ControlType.Button),
                                    new PropertyCondition(AutomationElementWrapper.ClassNameProperty, ToggleButtonClassName),
                                    new PropertyCondition(AutomationElementWrapper.IsKeyboardFocusableProperty, true)))), _cacheRequest);

                    // Select is lazy, so the interactors are only created by the ToList call
                    // below. Each one uses the element's cached bounding rectangle.
                    var interactors = elements.Cast<AutomationElementWrapper>().Select(child => _agent.CreateInteractor(child.Cached.BoundingRectangle, actionCenterHandle, null, child));

                    _actionCenterInteractors = interactors.ToList();

                    if (!string.IsNullOrEmpty(parentId))
                    {
                        _actionCenterInteractors.ForEach(x => x.SetParentId(parentId));
                    }

                    // When nothing is highlighted the gaze delay is 0, so the first look focuses
                    // at once; once a highlight exists, a rebuild uses the configured delay. A
                    // single behaviour instance is shared by all interactors and reports the gazed
                    // interactor id to OnTentativeFocus.
                    var gazeAwareBehavior = new GazeAwareBehavior(GazeAwareMode.Activatable, TimeSpan.FromMilliseconds(_highlightInteractor != null ? _userSettings.WindowsCore.ActionCenter.Focus.GazeAwareDelay : 0)).HasGaze(OnTentativeFocus);
                    var activatableBehavior = new ActivatableBehavior();

                    _actionCenterInteractors.ForEach(x =>
                    {
                        x.AddBehavior(gazeAwareBehavior);
                        x.AddBehavior(activatableBehavior);
                    });

                    if (_userSettings.WindowsCore.ActionCenter.Focus.UseMasks)
                    {
                        _actionCenterInteractors.ForEach(AddMask);
                    }

                    // The list is only marked valid after it has been fully built and configured.
                    _invalidState = false;
                    return _actionCenterInteractors;
                }
            }
            catch (Exception)
            {
                return new List<WindowsCoreInteractor>();
            }
        }

        public void AssignAgent(WindowInteractorAgent agent)
        {
            _agent = agent;
        }

        /// <summary>
        /// Clears the element and handle so the next LazyInit binds again. The interactor list and
        /// the invalid flag are left as they are.
        /// </summary>
        internal void Stop()
        {
            if (_invalidationEventsSubscriber != null)
            {
                _invalidationEventsSubscriber.Dispose();
            }

            _keyboard.KeyDown -= OnKeyDown;
            _keyboard.Unregister();

            // Runs on the dispatcher and is not awaited.
            UnSubscribe();

            _actionCenterElement = null;
            _actionCenterHandle = IntPtr.Zero;
        }

        /// <summary>
        /// UI Automation callback for offscreen, scroll and invoke changes. It schedules one
        /// unhighlight after GazeAwareDelay. OnTentativeFocus resets that throttle, so continued
        /// gaze cancels the unhighlight.
        /// </summary>
        internal void OnInvalidate(object sender, AutomationEventArgs e)
        {
            lock (_highlightLock)
            {
                if (!_unhighlightScheduled)
                {
                    _lostFocusThrottle.Trigger(OnUnhightlightTriggered, _userSettings.WindowsCore.ActionCenter.Focus.GazeAwareDelay);
                    _unhighlightScheduled = true;
                }
            }

            _invalidState = true;
            // The timestamp starts the MinInvalidateTimeMs grace period checked in
            // GetIsCacheValid.
            _invalidationTime = DateTime.Now;
        }

        protected override void DisposeManagedResources()
        {
            _cacheRequest?.Dispose();

            base.DisposeManagedResources();
        }

        /// <summary>
        /// Returns false when no element could be bound, for example with a zero handle and nothing
        /// bound yet.
        /// </summary>
        private bool PrepareWorker(IntPtr actionCenterHandle)
        {
            if (WasShellExpHostRestarted(actionCenterHandle))
            {
                Stop();
            }

            LazyInit(actionCenterHandle);

            return _actionCenterElement != null;
        }

        /// <summary>
        /// An empty or missing list is never valid, so clearing the list forces a rebuild even
        /// within the grace period.
        /// </summary>
        private bool GetIsCacheValid()
        {
            if (_actionCenterInteractors == null || _actionCenterInteractors.Count == 0)
            {
                return false;
            }

            if (!_invalidState)
            {
                return true;
            }

            return (DateTime.Now - _invalidationTime).TotalMilliseconds < MinInvalidateTimeMs;
        }

        private bool WasShellExpHostRestarted(IntPtr actionCenterHandle)
        {
            return _actionCenterHandle != IntPtr.Zero && _actionCenterHandle != actionCenterHandle;
        }

        /// <summary>
        /// Ignored while invalid. Left and Right move between tiles and change nothing here, while
        /// Delete, Space and Return are only counted. Any other key drops the highlight and starts
        /// the keyboard-ignore window.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            if (_invalidState)
            {
                return;
            }

            //disregard Left/Right ActionCenter tiles navigation
            if (keyEventArgs.Data.Key == VirtualKey.Left || keyEventArgs.Data.Key == VirtualKey.Right)
            {
                return;
            }

            if (keyEventArgs.Data.Key == VirtualKey.Delete || keyEventArgs.Data.Key == VirtualKey.Space || keyEventArgs.Data.Key == VirtualKey.Return)
            {
                //user wants to either remove or invoke a notification
                _statisticsRecorder.Record("windowscore.actioncenter.focus.keypressed");
                return;
            }

            OnUnhightlightTriggered();
            _keyboardIgnoreTime = DateTime.Now + TimeSpan.FromMilliseconds(_userSettings.WindowsCore.ActionCenter.Focus.IgnoreFocusGazeAfterKeyboardDelay);
        }

        /// <summary>
        /// Does nothing if already bound or if the handle is zero.
        /// </summary>
        private void LazyInit(IntPtr actionCenterHandle)
        {
            if (_actionCenterElement != null || actionCenterHandle == IntPtr.Zero)
            {
                return;
            }

            // First throws if no shell host process is running; the exception reaches the catch in
            // GetInteractors, and because the element stays null the next call tries again.
            _shellExpHostProcessId = Process.GetProcessesByName(ShellExpHostName).First().Id;

            _actionCenterHandle = actionCenterHandle;
            _actionCenterElement = AutomationElementWrapper.FromHandle(actionCenterHandle, _cacheRequest);

            // InitializeSubscribers is async void, so binding continues without waiting for the
            // automation handlers to be attached.
            InitializeSubscribers();

            // Only WinEvents from the shell host process reach OnInvalidateInteractors; the Select
            // is an identity projection.
            _invalidationEvents = _winEventWatcher.Observable.Where(IsActionCenterProcessEvent).Select(i => i);
            _invalidationEventsSubscriber = _invalidationEvents.Subscribe(OnInvalidateInteractors);
            _keyboard.Register();
            _keyboard.KeyDown += OnKeyDown;
        }

        /// <summary>
        /// Only a cloak event on a CoreWindow-class window invalidates the list. The list is
        /// cleared rather than timestamped, so the next request rebuilds it at once.
        /// </summary>
        private void OnInvalidateInteractors(WinEventData eventData)
        {
            //Disregard event while already in invalid mode
            if (_invalidState)
            {
                return;
            }

            if (eventData.WinEventTypeId == WinEventType.ObjectCloaked && eventData.ClassName == CoreWindowClassName)
            {
                lock (_interactorsLock)
                {
                    _invalidState = true;
                    _actionCenterInteractors.Clear();
                }
                OnUnhightlightTriggered();
            }
        }

        private bool IsActionCenterProcessEvent(WinEventData data)
        {
            return data.ProcessId == _shellExpHostProcessId;
        }

        private async void InitializeSubscribers()
        {
            await _disp.Invoke(SubscribeToUiAutomationEvents);
        }

        private void UnSubscribe()
        {
            _disp.Invoke(UnSubscribeToUiAutomationEvents);
        }

        /// <summary>
        /// The _isSubscribed flag makes repeated calls a no-op. The three handlers cover
        /// IsOffscreen changes, vertical scroll changes and invoke events on all descendants.
        /// </summary>
        private void SubscribeToUiAutomationEvents()
        {
            try
            {
                lock (_subscribeLock)
                {
                    if (_isSubscribed)
                    {
                        return;
                    }

                    _isSubscribed = true;

                    Automation.AddAutomationPropertyChangedEventHandler(_actionCenterElement, TreeScope.Descendants, OnInvalidate, AutomationElementWrapper.IsOffscreenProperty);
                    Automation.AddAutomationPropertyChangedEventHandler(_actionCenterElement, TreeScope.Descendants, OnInvalidate, ScrollPattern.VerticalScrollPercentProperty);
                    Automation.AddAutomationEventHandler(InvokePattern.InvokedEvent, _actionCenterElement, TreeScope.Descendants, OnInvalidate);
                }
            }
            catch (Exception)
            {
                // The flag is cleared again so that a failed attempt does not read as subscribed.
                _isSubscribed = false;
                this.LogWarning("Action Center Feature: SubscribeToUiAutomationEvents failed. Couldn't subscribe to events");
            }
        }
        private void UnSubscribeToUiAutomationEvents()
        {
            try
            {
                lock (_subscribeLock)
                {
                    if (_actionCenterElement != null)
                    {
                        Automation.RemoveAutomationEventHandler(InvokePattern.InvokedEvent, _actionCenterElement, OnInvalidate);
                        Automation.RemoveAutomationPropertyChangedEventHandler(_actionCenterElement, OnInvalidate);
                        Automation.RemoveAutomationPropertyChangedEventHandler(_actionCenterElement, OnInvalidate);
                    }
                }
            }
            catch (Exception)
            {
                this.LogWarning("Action Center Feature : UnsubscribeToUIAutomationEvents failed");
            }

            // Cleared even when removal threw, so a later bind can subscribe again.
            _isSubscribed = false;
        }
        /// <summary>
        /// Reacts to gaze on an interactor by moving the highlight there. A repeat look at the
        /// current highlight returns early, and while the list is invalid the highlight is dropped
        /// and the list is cleared. If the id is not found in the list, the old highlight stays
        /// removed and nothing new is highlighted.
        /// </summary>
        private void OnTentativeFocus(string interactorId)
        {
            lock (_interactorsLock)
            {
                try
                {
                    lock (_highlightLock)
                    {
                        if (_highlightInteractor != null)
                        {
                            // A fresh gaze hit cancels any unhighlight scheduled by OnInvalidate.
                            _lostFocusThrottle.Reset();
                            _unhighlightScheduled = false;
                            if (_invalidState)
                            {
                                _actionCenterInteractors.Clear();
                                _highlightInteractor.FocusType = FocusType.Tentative;
                                _display.Unhighlight(_highlightInteractor);
                                _highlightInteractor = null;
                                return;
                            }

                            if (_highlightInteractor.Id == interactorId)
                            {
                                return;
                            }

                            _highlightInteractor.FocusType = FocusType.Tentative;
                            _display.Unhighlight(_highlightInteractor);
                        }

                        if (_invalidState)
                        {
                            _actionCenterInteractors.Clear();
                            return;
                        }

                        var focusCenterInteractor = _highlightInteractor;
                        _highlightInteractor = _actionCenterInteractors.FirstOrDefault(x => x.Id == interactorId);

                        if (_highlightInteractor == null)
                        {
                            return;
                        }

                        // Clearing the list on the first highlight forces the next GetInteractors
                        // to rebuild, now with the configured gaze delay instead of 0.
                        if (focusCenterInteractor == null)
                        {
                            _actionCenterInteractors.Clear();
                        }

                        // Items that support selection are selected before they get keyboard
                        // focus.
                        if (_highlightInteractor.AutomationElement.TryGetCurrentPattern(SelectionItemPattern.Pattern, out object sel))
                        {
                            ((SelectionItemPattern)sel).Select();
                        }

                        _highlightInteractor.FocusType = FocusType.Activatable;
                        _highlightInteractor.AutomationElement.SetFocus();

                        _display.Highlight(_highlightInteractor);
                    }
                }
                catch (Exception)
                {
                    // On failure the interactor is reset to tentative and forgotten, without
                    // calling Unhighlight on the display.
                    lock (_highlightLock)
                    {
                        if (_highlightInteractor != null)
                        {
                            _highlightInteractor.FocusType = FocusType.Tentative;
                            _highlightInteractor = null;
                        }
                    }

                    this.LogWarning("Action Center Feature: OnTentativeFocus failed to focus element");
                }
            }
        }
        /// <summary>
        /// Does nothing when no interactor is highlighted, and only then clears the scheduled flag.
        /// </summary>
        private void OnUnhightlightTriggered()
        {
            lock (_highlightLock)
            {
                if (_highlightInteractor != null)
                {
                    _highlightInteractor.FocusType = FocusType.Tentative;
                    _display.Unhighlight(_highlightInteractor);
                    _highlightInteractor = null;
                    _unhighlightScheduled = false;
                }
            }
        }

        /// <summary>
        /// The window counts as present only while its element has children. Any exception while
        /// reading the count means absent.
        /// </summary>
        private bool IsWindowExisting()
        {
            try
            {
                if (_actionCenterElement.ChildrenCount != 0)
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Stops polling when nothing is bound or the list is already invalid, and reschedules
        /// itself while the window exists. Otherwise it drops the highlight and invalidates the
        /// list with a fresh timestamp.
        /// </summary>
        private void OnCheckWindowExists()
        {
            lock (_interactorsLock)
            {
                if (_actionCenterElement == null || _invalidState)
                {
                    return;
                }
                else if (IsWindowExisting())
                {
                    _checkWindowExists.Reset();
                    _checkWindowExists.Trigger(OnCheckWindowExists, CheckExistWindowTimeMs);
                    return;
                }

                OnUnhightlightTriggered();
                _actionCenterInteractors.Clear();
                _invalidState = true;
                _invalidationTime = DateTime.Now;
            }
        }

        /// <summary>
        /// ToggleButton-class elements get the 12-byte mask with sizes 4 and 3, and all other
        /// elements get the 5-byte mask with sizes 1 and 5. In both cases the byte count equals the
        /// product of the two sizes.
        /// </summary>
        private void AddMask(WindowsCoreInteractor interactor)
        {
            if (interactor.AutomationElement.Cached.ClassName == ToggleButtonClassName)
            {
                byte[] mask = {255, 1, 1, 0, 1, 1, 1, 0, 255, 255, 1, 1};
                interactor.SetMask(4,3, mask);
            }
            else
            {
                byte[] mask = { 0, 1, 255, 1, 0 };
                interactor.SetMask(1, 5, mask);
            }
        }
    }
}
