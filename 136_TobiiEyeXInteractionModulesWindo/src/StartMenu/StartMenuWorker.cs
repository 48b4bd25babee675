/*
 * Tracks the Start menu through UI Automation and turns its visible buttons, list items and menu
 * items into gaze interactors. InitializeWorker subscribes to drag, invoke, scroll and bounds
 * events on the dispatcher, and each event schedules a throttled rebuild of the interactor list.
 * Every interactor shares one activatable behavior that taps the element's centre and one delayed
 * gaze-aware behavior that gives the element UI Automation focus. The list is guarded by
 * _interactorsListLock and is replaced whole on each rebuild or unsubscribe. SetStartMenuHandler
 * and AssignAgent are expected to run before InitializeWorker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Automation;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Input;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Core.Utils.Threading;
using Tobii.EyeX.Interaction.Modules.WindowsCore.Common;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.StartMenu
{
    internal class StartMenuWorker : DisposableBaseWithoutFinalizer
    {
        private readonly User32Facade _user32;
        private readonly IInputEmulationProvider _inputEmulationProvider;
        /// <summary>
        /// Guards reads and replacements of _startMenuInteractors and of the highlight state, which
        /// UI Automation callbacks, the throttle and agent queries all touch.
        /// </summary>
        private readonly Object _interactorsListLock = new object();
        /// <summary>
        /// Delay in ms passed to the throttle for interactor rebuilds.
        /// </summary>
        private const int InvalidateDelayMs = 700;
        private readonly IWindowsCoreHighlightDisplay _highlightDisplay;
        private readonly IThrottledInvoker _invalidateThrottle;
        private readonly IThreadDispatcher _dispatcher;
        /// <summary>
        /// Requests only the bounding rectangle, which GetStartMenuInteractors reads from Cached
        /// when it creates interactors.
        /// </summary>
        private readonly CacheRequest _cacheRequest;
        private IntPtr _startMenuHwnd;
        private AutomationElementWrapper _startMenu;
        private List<WindowsCoreInteractor> _startMenuInteractors = new List<WindowsCoreInteractor>();
        /// <summary>
        /// Becomes true only when SubscribeToUIAutomationEvents succeeds. Stop clears it first,
        /// which turns pending refreshes into no-ops.
        /// </summary>
        private bool _isSubscribed;
        private WindowsCoreInteractor _highlightedInteractor;
        private WindowInteractorAgent _agent;

        public StartMenuWorker(User32Facade user32, IInputEmulationProvider inputEmulationProvider,
            IThreadDispatcherPool pool, IWindowsCoreHighlightDisplay highlightDisplay, IThrottledInvoker invalidateThrottle)
        {
            _user32 = user32;
            _inputEmulationProvider = inputEmulationProvider;
            _highlightDisplay = highlightDisplay;
            // A single dispatcher is taken from the pool, so subscribing and unsubscribing both
            // run through it.
            _dispatcher = pool.GetDispatcher();

            _cacheRequest = new CacheRequest();
            _cacheRequest.Add(AutomationElementWrapper.BoundingRectangleProperty);
            _invalidateThrottle = invalidateThrottle;
            _isSubscribed = false;
            _highlightedInteractor = null;
        }

        internal bool IsSubscribed
        {
            get { return _isSubscribed; }
        }

        internal WindowsCoreInteractor HighlightedInteractor
        {
            get
            {
                return _highlightedInteractor;
            }
        }

        public void AssignAgent(WindowInteractorAgent agent)
        {
            _agent = agent;
        }

        /// <summary>
        /// Being async void, this cannot be awaited, and callers learn of success only through
        /// IsSubscribed. The refresh is scheduled after the dispatched subscription finishes and
        /// does nothing if that subscription failed.
        /// </summary>
        internal async void InitializeWorker()
        {

            await _dispatcher.Invoke(SubscribeToUIAutomationEvents);

            ScheduleInteractorsRefresh();
        }

        internal void UnSubscribeToUIAAsync()
        {
            // The returned task is not awaited, so handler removal and the list reset happen later
            // on the dispatcher.
            _dispatcher.Invoke(UnSubscribeToUIAutomationEvents);
        }

        /// <summary>
        /// Returns the current list reference. Rebuilds replace the list rather than change it, so
        /// the caller holds a stable snapshot.
        /// </summary>
        internal List<WindowsCoreInteractor> GetInteractors()
        {
            lock (_interactorsListLock)
            {
                return _startMenuInteractors;
            }
        }

        /// <summary>
        /// Clears the flag first so refreshes stop, then removes any highlight through OnLostFocus,
        /// then queues removal of the event handlers.
        /// </summary>
        internal void Stop()
        {
            _isSubscribed = false;
            if (_highlightedInteractor != null)
            {
                OnLostFocus(_highlightedInteractor.Id);
            }
            UnSubscribeToUIAAsync();
        }

        /// <summary>
        /// Subscription builds the automation element from this handle, so it has to be set before
        /// InitializeWorker.
        /// </summary>
        internal void SetStartMenuHandler(IntPtr startMenuHwnd)
        {
            _startMenuHwnd = startMenuHwnd;
        }

        protected override void DisposeManagedResource()
        {
            if (_cacheRequest != null)
            {
                _cacheRequest.Dispose();
            }
            if (_startMenu != null)
            {
                _startMenu.Dispose();
            }
            base.DisposeManagedResource();
        }

        /// <summary>
        /// Runs on the dispatcher. An already subscribed worker returns at once; otherwise the
        /// previous wrapper is disposed and a fresh one is built from _startMenuHwnd.
        /// </summary>
        private void SubscribeToUIAutomationEvents()
        {
            try
            {
                if (_isSubscribed)
                {
                    return;
                }
                if (_startMenu != null) { _startMenu.Dispose(); }
                _startMenu = AutomationElementWrapper.FromHandleWithoutCache(_startMenuHwnd);
                // Four events lead to a refresh: drag completion anywhere in the subtree, invokes
                // in descendants, vertical scroll changes in descendants, and bounds changes on
                // the menu element itself.
                Automation.AddAutomationEventHandler(DragPattern.DragCompleteEvent, _startMenu, TreeScope.Subtree, OnLayoutChanged);
                Automation.AddAutomationEventHandler(InvokePattern.InvokedEvent, _startMenu, TreeScope.Descendants, OnInvokedEvent);
                Automation.AddAutomationPropertyChangedEventHandler(_startMenu, TreeScope.Descendants, OnInvokedEvent, ScrollPattern.VerticalScrollPercentProperty);
                Automation.AddAutomationPropertyChangedEventHandler(_startMenu, TreeScope.Element, OnInvokedEvent, AutomationElementWrapper.BoundingRectangleProperty);
                _isSubscribed = true;
            }
            catch (Exception)
            {
                // After a failure IsSubscribed stays false, so the agent returns an empty list and
                // the next query tries again.
                this.LogWarning("StartMenu Feature : SubscribeToUIAutomationEvents failed. Couldn't find start menu window");
            }
        }

        /// <summary>
        /// Both event handlers schedule a rebuild and then set UI Automation focus on the Start
        /// menu element.
        /// </summary>
        private void OnLayoutChanged(object sender, AutomationEventArgs e)
        {
            ScheduleInteractorsRefresh();
            _startMenu.SetFocus();
        }

        private void OnInvokedEvent(object sender, AutomationEventArgs e)
        {
            ScheduleInteractorsRefresh();
            _startMenu.SetFocus();
        }

        private void ScheduleInteractorsRefresh()
        {
            if (!_isSubscribed)
            {
                return;
            }

            // Any pending trigger is reset before UpdateInteractors is scheduled again with the
            // InvalidateDelayMs minimum delay.
            _invalidateThrottle.Reset();
            _invalidateThrottle.Trigger(UpdateInteractors, InvalidateDelayMs, TriggerMethod.MinimumDelay);
        }

        private void UpdateInteractors()
        {
            // Checked again because Stop may run between scheduling and execution.
            if (!_isSubscribed)
            {
                return;
            }
            lock (_interactorsListLock)
            {
                // The UI Automation query runs inside the lock, so HasGaze, OnActivated and
                // GetInteractors wait until the rebuild finishes.
                _startMenuInteractors = GetStartMenuInteractors();
            }
        }

        private List<WindowsCoreInteractor> GetStartMenuInteractors()
        {
            try
            {
                // Offscreen elements are excluded, so only visible buttons become interactors.
                AutomationElementWrapperCollection foundButtons = _startMenu.FindAllWithCaching(
                                                                        TreeScope.Descendants,
                                                                        new AndCondition(
                                                                            new PropertyCondition(AutomationElementWrapper.IsOffscreenProperty, false),
                                                                            new PropertyCondition(AutomationElementWrapper.ControlTypeProperty, ControlType.Button)
                                                                        ),
                                                                        _cacheRequest
                                                                    );

                // List items and menu items are gathered in a second query and appended after the
                // buttons.
                AutomationElementWrapperCollection foundItems = _startMenu.FindAllWithCaching(
                                                                        TreeScope.Descendants,
                                                                        new AndCondition(
                                                                            new PropertyCondition(AutomationElementWrapper.IsOffscreenProperty, false),
                                                                            new OrCondition(
                                                                                new PropertyCondition(AutomationElementWrapper.ControlTypeProperty, ControlType.ListItem),
                                                                                new PropertyCondition(AutomationElementWrapper.ControlTypeProperty, ControlType.MenuItem)
                                                                            )
                                                                        ),
                                                                        _cacheRequest
                                                                    );

                const int gazeDelayMs = 100;
                // One behavior instance of each kind is shared by every interactor. The callbacks
                // receive an interactor id, which the handlers look up in _startMenuInteractors.
                var activatableBehavior = new ActivatableBehavior().WhenActivated(OnActivated);
                // Delayed gaze-aware mode with a 100 ms delay reports gaze to HasGaze.
                var gazeAwareBehavoir = new GazeAwareBehavior(GazeAwareMode.Delayed, TimeSpan.FromMilliseconds(gazeDelayMs)).HasGaze(HasGaze);

                // Each element's cached bounds become the interactor's bounds; the interactor is
                // tied to the Start menu window handle and keeps the element for later focus
                // calls.
                List<WindowsCoreInteractor> startMenuInteractors = foundButtons.Cast<AutomationElementWrapper>().Select(child => _agent.CreateInteractor((Rectangle)child.Cached.BoundingRectangle, _startMenuHwnd, null, child)).ToList();
                startMenuInteractors.AddRange(foundItems.Cast<AutomationElementWrapper>().Select(child => _agent.CreateInteractor((Rectangle)child.Cached.BoundingRectangle, _startMenuHwnd, null, child)));

                startMenuInteractors.ForEach(x => x.AddBehavior(activatableBehavior));
                startMenuInteractors.ForEach(x => x.AddBehavior(gazeAwareBehavoir));

                // If any step above throws, an empty list is returned instead, so a failed rebuild
                // leaves no interactors.
                return startMenuInteractors;
            }

            catch (NullReferenceException) { return new List<WindowsCoreInteractor>(); }
            catch (UnauthorizedAccessException) { return new List<WindowsCoreInteractor>(); }
            catch (ElementNotAvailableException) { return new List<WindowsCoreInteractor>(); }
            catch (COMException) { return new List<WindowsCoreInteractor>(); }
            catch (Exception) { return new List<WindowsCoreInteractor>(); }
        }

        /// <summary>
        /// Gives UI Automation focus to the gazed element. Ids missing from the current list are
        /// ignored, as are elements that have vanished or refuse access.
        /// </summary>
        private void HasGaze(string interactorid)
        {
            lock (_interactorsListLock)
            {
                WindowsCoreInteractor startMenuInteractor = _startMenuInteractors.FirstOrDefault(c => c.Id == interactorid);

                if (startMenuInteractor == null)
                {
                    return;
                }
                try
                {
                    startMenuInteractor.AutomationElement.SetFocus();
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch (ElementNotAvailableException)
                {
                }
                catch (COMException)
                {

                }
            }
        }

        /// <summary>
        /// Taps the centre of the interactor's bounds through touch emulation; for example, bounds
        /// at X 100, Y 200 with width 40 and height 60 give a tap at (120, 230). The statistic is
        /// recorded outside the lock, and only when a matching interactor was found.
        /// </summary>
        private void OnActivated(string interactorId)
        {
            lock (_interactorsListLock)
            {
                WindowsCoreInteractor startMenuInteractor = _startMenuInteractors.FirstOrDefault(x => x.Id == interactorId);


                if (startMenuInteractor == null)
                {
                    return;
                }

                Rectangle rect = startMenuInteractor.Bounds;
                _inputEmulationProvider.Touch.Tap(new Vector2(rect.X + (rect.Width / 2), rect.Y + (rect.Height / 2)));
            }
            StatisticRecorder.Record("windowscore.startmenu.activate");
        }
        private string GetIdFromBounds(Rect bounds)
        {
            return String.Format("{0}{1}{2}{3}", bounds.X, bounds.Y, bounds.Height, bounds.Width);
        }
        /// <summary>
        /// Looks up the id and falls back to the current highlight, so Stop can clear a highlight
        /// whose interactor was dropped by a rebuild.
        /// </summary>
        private void OnLostFocus(string interactorId)
        {
            lock (_interactorsListLock)
            {
                WindowsCoreInteractor newFocusedInteractor = _startMenuInteractors.FirstOrDefault(x => x.Id == interactorId) ?? _highlightedInteractor;
                if (newFocusedInteractor == null)
                {
                    return;
                }

                newFocusedInteractor.FocusType = FocusType.None;
                _highlightDisplay.Unhighlight(newFocusedInteractor);
                _highlightedInteractor = null;
            }
        }

        /// <summary>
        /// Ignored when not subscribed or when the id is already highlighted. Otherwise it marks
        /// the matching interactor as focused, stores it as the highlight and shows it.
        /// </summary>
        private void OnTentativeFocus(string interactorId)
        {
            lock (_interactorsListLock)
            {
                if (!_isSubscribed || (_highlightedInteractor != null && _highlightedInteractor.Id == interactorId))
                {
                    return;
                }

                WindowsCoreInteractor candidate = _startMenuInteractors.FirstOrDefault(x => x.Id == interactorId);
                if (candidate == null)
                {
                    return;
                }
                candidate.FocusType = FocusType.Focus;
                _highlightedInteractor = candidate;
                _highlightDisplay.Highlight(candidate);
            }
        }

        /// <summary>
        /// Runs on the dispatcher. It removes the drag, invoke and property-changed handlers when a
        /// wrapper exists, then empties the interactor list under the lock.
        /// </summary>
        private void UnSubscribeToUIAutomationEvents()
        {
            try
            {
                if (_startMenu != null)
                {
                    Automation.RemoveAutomationEventHandler(DragPattern.DragCompleteEvent, _startMenu, OnLayoutChanged);
                    Automation.RemoveAutomationEventHandler(InvokePattern.InvokedEvent, _startMenu, OnInvokedEvent);
                    Automation.RemoveAutomationPropertyChangedEventHandler(_startMenu, OnInvokedEvent);
                }
                lock (_interactorsListLock)
                {
                    _startMenuInteractors = new List<WindowsCoreInteractor>();
                }
            }
            catch (Exception)
            {
                // Only logged; the interactor list is left as it was if removal threw first.
                this.LogWarning("StartMenu Feature : UnsubscribeToUIAutomationEvents failed. Couldn't find start menu window");
            }
        }
    }
}
