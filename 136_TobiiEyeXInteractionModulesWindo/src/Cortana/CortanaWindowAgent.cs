/*
 * Exposes the clickable UI Automation elements of one window as interactors, and taps the centre
 * of an element when it is activated. A query through GetInteractorsInRectangle rebuilds the cache
 * only while _needRefresh is set. That flag is raised by process registration or unregistration,
 * by the window closing, by a failed build, or by screen changes the cache cannot explain.
 * BuildCache fills _elementsCache, records the greeting line's bounds, and subscribes to the
 * window-closed event on the automation dispatcher and to screen changes for the window.
 * _elementsCache is replaced or read under _elementsLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Action = System.Action;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;
using Vector2 = Tobii.Tech.NETCommon.Mathematics.Vector2;

using Tobii.EyeX.Automation;
using Tobii.EyeX.Interaction.Core.ScreenChangesDetection;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Core.Utils.Threading;
using Tobii.EyeX.Interaction.Core.Win32;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Interaction.Core.Input;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.Cortana
{
    class CortanaWindowAgent : WindowInteractorAgent
    {
        /// <summary>
        /// Source of screen-change notifications; the listener created in SubscribeToScreenChanges
        /// is registered and removed here.
        /// </summary>
        private readonly IScreenChangesDetector _screenChangesDetector;
        private readonly IWindowInfoManager _windowInfoManager;
        private readonly IInputEmulationProvider _inputEmulationProvider;
        private readonly object _elementsLock = new object();
        /// <summary>
        /// Null until the first build. Afterwards it is replaced by a new list on every rebuild or
        /// window close, not cleared in place.
        /// </summary>
        private List<WindowsCoreInteractor> _elementsCache;
        private CacheRequest _cacheRequest;
        /// <summary>
        /// Handler registration and removal for UI Automation both run through this one dispatcher.
        /// </summary>
        private IThreadDispatcher _automationEventsThreadDispatcher;
        private bool _subscribed;
        private bool _needRefresh;
        private WindowScreenChangesListener _windowScreenChangesListener;
        /// <summary>
        /// Bounds of the greeting line found in the last build, or the default Rectangle when none
        /// was found; used to decide whether an unexplained screen change needs a rebuild.
        /// </summary>
        private Rectangle _greetingRectangle;
        private AutomationElementWrapper _subscribedRootElement;

        public CortanaWindowAgent(IThreadDispatcherPool threadDispatcherPool,
           IScreenChangesDetector screenChangesDetector, IWindowInfoManager windowInfoManager, IInputEmulationProvider inputEmulationProvider
            ) : base("CortanaAgent")
        {
            _screenChangesDetector = screenChangesDetector;
            _windowInfoManager = windowInfoManager;
            _inputEmulationProvider = inputEmulationProvider;
            _cacheRequest = new CacheRequest();
            // Only BoundingRectangle is cached, so element.Cached.BoundingRectangle in BuildCache
            // reads the value fetched with the search.
            _cacheRequest.Add(AutomationElementWrapper.BoundingRectangleProperty);
            _automationEventsThreadDispatcher = threadDispatcherPool.GetDispatcher();
        }

        public override IntPtr WindowHandle
        {
            // The agent is not tied to a fixed window; the window to inspect comes from the
            // handles passed to GetInteractorsInRectangle.
            get { return IntPtr.Zero; }
        }

        public override IEnumerable<WindowsCoreInteractor> Interactors
        {
            get
            {
                lock (_elementsLock)
                {
                    // Returns a copy, so callers can enumerate it while the cache is swapped on
                    // another thread.
                    return _elementsCache == null ? null : _elementsCache.ToList();
                }
            }
        }

        public override void OnProcessAgentRegistered(int processId)
        {
            _needRefresh = true;
        }

        public override void OnProcessAgentUnregistered(int processId)
        {
            _needRefresh = true;
            UnsubscribeFromScreenChanges();
        }

        public override IEnumerable<WindowsCoreInteractor> GetInteractorsInRectangle(IEnumerable<IntPtr> windowHandles, Rectangle searchRectangle)
        {
            if (_needRefresh)
            {
                _needRefresh = false;

                // The first handle is the window that gets searched, so the sequence must not be
                // empty while a refresh is pending.
                var id = windowHandles.First();
                BuildCache(id);
            }
            if (_elementsCache != null)
                return _elementsCache.Where(t => t.Bounds.IntersectsWith(searchRectangle)).ToList();
            return new List<WindowsCoreInteractor>();
        }

        public override WindowsCoreInteractor GetInteractorById(string id)
        {
            return _elementsCache.FirstOrDefault(t => t.Id == id);
        }

        protected override void DisposeManagedResources()
        {
            UnsubscribeFromScreenChanges();
            // The root element is copied into a local so the dispatched lambda uses the value read
            // at dispose time.
            var subscribedRootElement = _subscribedRootElement;
            if (_subscribed && subscribedRootElement != null)
            {
                _automationEventsThreadDispatcher.Invoke(() => UnsubscribeToUIAutomationEvents(subscribedRootElement));
            }

            if (_cacheRequest != null)
            {
                _cacheRequest.Dispose();
            }

            base.DisposeManagedResources();
        }

        private void BuildCache(IntPtr windowId)
        {
            lock (_elementsLock)
            {
                _elementsCache = new List<WindowsCoreInteractor>();

                // The root element holds the cache request, so the searches below return elements
                // with their bounding rectangles prefetched.
                AutomationElementWrapper rootElement = AutomationElementWrapper.FromHandle(windowId, _cacheRequest);


                // Matches on-screen elements anywhere in the subtree that are hyperlinks, buttons,
                // data items, edits, images, check boxes or radio buttons, plus list items whose
                // class name is ListViewItem or PivotItem.
                var all = rootElement.FindAllWithCaching(TreeScope.Subtree, new AndCondition(new PropertyCondition(AutomationElementWrapper.IsOffscreenProperty, false), 
                    new OrCondition(
                    new PropertyCondition(AutomationElementWrapper.ControlTypeProperty, ControlType.Hyperlink),
                    new PropertyCondition(AutomationElementWrapper.ControlTypeProperty, ControlType.Button),
                    new PropertyCondition(AutomationElementWrapper.ControlTypeProperty, ControlType.DataItem),
                    new PropertyCondition(AutomationElementWrapper.ControlTypeProperty, ControlType.Edit),
                    new PropertyCondition(AutomationElementWrapper.ControlTypeProperty, ControlType.Image),
                    new PropertyCondition(AutomationElementWrapper.ControlTypeProperty, ControlType.CheckBox),
                    new PropertyCondition(AutomationElementWrapper.ControlTypeProperty, ControlType.RadioButton),
                    new AndCondition(new PropertyCondition(AutomationElementWrapper.ControlTypeProperty, ControlType.ListItem)
                        ,new OrCondition(new PropertyCondition(AutomationElementWrapper.ClassNameProperty, "ListViewItem"), new PropertyCondition(AutomationElementWrapper.ClassNameProperty, "PivotItem")))
                    )), _cacheRequest);
                // With no result the cache stays an empty list and the next query retries.
                // Subscriptions are skipped for this attempt.
                if (all == null)
                {
                    _needRefresh = true;
                    return;
                }

                foreach (var automationElement in all.Cast<AutomationElementWrapper>())
                {
                    Rectangle bounds = automationElement.Cached.BoundingRectangle;

                    automationElement.GetRuntimeId();

                    var interactor = CreateInteractor(bounds, windowId, null, automationElement);

                    // Each activation of the interactor calls OnActivated with its id.
                    interactor.AddBehavior(new ActivatableBehavior(false, false).WhenActivated(OnActivated));

                    _elementsCache.Add(interactor);
                }

                var greeting = rootElement.FindFirst(TreeScope.Children, new PropertyCondition(AutomationElementWrapper.AutomationIdProperty, "GreetingLine1"), _cacheRequest);
                // Only direct children are searched for the greeting line.
                _greetingRectangle = greeting != null ? new Rectangle(greeting.Current.BoundingRectangle) : default(Rectangle);

                _automationEventsThreadDispatcher.Invoke(() =>
                                                     {
                                                         SubscribeToUIAutomationEvents(rootElement);
                                                     }
                    );
                // This runs under _elementsLock, so listener creation cannot interleave with
                // another build.
                SubscribeToScreenChanges(windowId);
            }
        }

        private void SubscribeToScreenChanges(IntPtr windowHandle)
        {

            // At most one listener exists at a time, and it keeps the handle it was created with
            // until UnsubscribeFromScreenChanges drops it.
            if (_windowScreenChangesListener == null)
            {
                _windowScreenChangesListener = new WindowScreenChangesListener(_windowInfoManager, windowHandle);
                _windowScreenChangesListener.RectanglesChanged += WindowScreenChangesListenerOnRectanglesChanged;
                _screenChangesDetector.Subscribe(_windowScreenChangesListener);
            }
        }
        private void UnsubscribeFromScreenChanges()
        {

            if (_windowScreenChangesListener != null)
            {
                _screenChangesDetector.Unsubscribe(_windowScreenChangesListener);
                _windowScreenChangesListener.RectanglesChanged -= WindowScreenChangesListenerOnRectanglesChanged;
                _windowScreenChangesListener = null;
            }

        }

        private void SubscribeToUIAutomationEvents(AutomationElementWrapper rootElement)
        {
            // While a handler is registered, later builds do not add another one, even for a new
            // root element.
            if (_subscribed)
            {
                return;
            }
            _subscribed = true;

            try
            {
                Automation.AddAutomationEventHandler(WindowPattern.WindowClosedEvent, rootElement, TreeScope.Element,
                    OnWindowCloseEvent);
                _subscribedRootElement = rootElement;
            }
            catch (Exception)
            {
                // If registration fails, _subscribed is cleared, so a later build retries.
                _subscribed = false;
                return;
            }
        }

        private void OnWindowCloseEvent(object sender, AutomationEventArgs e)
        {
            // The handler is registered only for WindowClosedEvent; the id is checked before the
            // cache is dropped.
            if (e.EventId == WindowPattern.WindowClosedEvent)
            {
                var element = (AutomationElementWrapper)sender;
                _automationEventsThreadDispatcher.Invoke(() =>
                {
                    UnsubscribeToUIAutomationEvents(element);
                });

                // The list is replaced under _elementsLock, so readers of the old list are unaffected.
                lock (_elementsLock)
                {
                    // Queries return nothing until the next query rebuilds, because _needRefresh
                    // is set below.
                    _elementsCache = new List<WindowsCoreInteractor>();
                }
                UnsubscribeFromScreenChanges();
                _needRefresh = true;
            }
        }

        private void UnsubscribeToUIAutomationEvents(AutomationElementWrapper element)
        {
            try
            {
                Automation.RemoveAutomationEventHandler(WindowPattern.WindowClosedEvent, element, OnWindowCloseEvent);
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                // _subscribed is cleared even when removal throws, so the next build can register
                // again.
                _subscribed = false;
            }
        }

        private void WindowScreenChangesListenerOnRectanglesChanged(object sender, WindowScreenChangesListener.RectanglesChangedEventArgs rectanglesChangedEventArgs)
        {
            lock (_elementsLock)
            {
                if (_elementsCache == null)
                {
                    return;
                }

                // Keeps the changed rectangles that touch no cached element, which means something
                // changed where no known interactor lies.
                var rectDifferense = rectanglesChangedEventArgs.Rectangles.Where(rect =>
                _elementsCache.All(element => !element.Bounds.IntersectsWith(rect))
                ).ToList();

                if (rectDifferense.Count > 0)
                {
                    // Without a greeting line, any such change forces a rebuild.
                    if (_greetingRectangle == default(Rectangle))
                    {
                        _needRefresh = true;
                    }
                    else
                        _needRefresh |= rectDifferense.Any(t => t.Top < _greetingRectangle.Top || t.Right < _greetingRectangle.Left || t.Left > _greetingRectangle.Right);
                }
                else
                {
                    // Every changed rectangle overlaps some element here. Those elements, each
                    // counted once, are checked for having moved or resized.
                    var changedItems = _elementsCache.Where(element => rectanglesChangedEventArgs.Rectangles.Any(rect => rect.IntersectsWith(element.Bounds))).DistinctBy(t => t.Id);

                    try
                    {
                        // Compares the cached bounds with the element's live bounds; any
                        // difference means the cache is stale.
                        _needRefresh |= changedItems.Any(t => t.Bounds != new Rectangle(t.AutomationElement.Current.BoundingRectangle));
                    }
                    catch (ElementNotAvailableException)
                    {
                        // The element no longer exists, so the cache is stale.
                        _needRefresh = true;
                    }
                }
            }
        }

        private void OnActivated(string interactorId)
        {
            var interactor = _elementsCache.FirstOrDefault(x => x.Id == interactorId);
            if (interactor != null)
            {
                var bounds = interactor.Bounds;
                // Taps the centre of the bounds; for example, X 100, Y 200, Width 50, Height 20
                // gives (125, 210).
                _inputEmulationProvider.Touch.Tap(new Vector2(bounds.X + bounds.Width / 2.0, bounds.Y + bounds.Height / 2.0));

                StatisticRecorder.Record("windowscore.cortana.activate");
            }
        }
    }
}
