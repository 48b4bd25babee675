/*
 * Keeps the registry of WPF elements that carry gaze properties and leaves the actual gaze work to
 * subclasses through the abstract setters, Register, Release and Click. An element is stored only
 * once it is loaded; until then, a weak Loaded handler defers the work, and on load every attached
 * property value is pushed through the setters again. Stored elements can get a click handler that
 * routes to Click, and they are released when unloaded. A five-second timer also releases elements
 * whose data context has been disconnected. Every read or change of the element collection happens
 * under Lock, and Dispose stops the timer and releases what is still stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Timer = System.Timers.Timer;

namespace Tobii.GazeSelection.FrameworkAbstraction
{
    public abstract class WpfPropertiesControllerBase<T> : IWpfPropertiesController, IDisposable where T : ClickHandledWpfGazeElement
    {
        /// <summary>
        /// Milliseconds between cleanup passes; System.Timers.Timer takes its interval in
        /// milliseconds, so 5000 is five seconds.
        /// </summary>
        private const int TimerInterval = 5000;
        /// <summary>
        /// Guards the element collection. C# locks are reentrant, so AddClickHandlers can hold it
        /// while calling IsStored, TryStore, Store and Retrieve, which take it again.
        /// </summary>
        private readonly object _lock = new object();
        private readonly WpfGazeElementCollection<T> _elements = new WpfGazeElementCollection<T>();
        private readonly Timer _timer;

        protected object Lock { get { return _lock; } }

        public abstract void SetIsActivatable(FrameworkElement element, bool isActivatable);
        public abstract void SetIsGazeAware(FrameworkElement element, bool isGazeAware);
        public abstract void SetIgnoreCommandBinding(FrameworkElement element, bool value);
        public abstract void SetActivationMethod(FrameworkElement element, string activationMethod);
        public abstract void SetDwellTime(FrameworkElement element, int dwellTime);
        public abstract void SetIsAlwaysInteractive(FrameworkElement element, bool isAlwaysInteractive);
        public abstract void SetActivatedCommand(FrameworkElement element, ICommand command);
        public abstract void SetActivatedCommandParameter(FrameworkElement element, object parameter);
        public abstract void AddActivationCallback(FrameworkElement element, EventHandler<RoutedEventArgs> callback);
        public abstract void RemoveActivationCallback(FrameworkElement element, EventHandler<RoutedEventArgs> callback);
        public abstract void AddHasGazeCallback(FrameworkElement element, EventHandler<HasGazeFocusChangedEventArgs> callback);
        public abstract void RemoveHasGazeCallback(FrameworkElement element, EventHandler<HasGazeFocusChangedEventArgs> callback);

        protected abstract void Release(FrameworkElement element);
        protected abstract void Register(FrameworkElement element);
        protected abstract void Click(FrameworkElement element);

        protected WpfPropertiesControllerBase()
        {
            // AutoReset keeps the timer firing repeatedly. Elapsed runs on a thread-pool thread,
            // which is why Cleanse hands its work to the UI dispatcher.
            _timer = new Timer(TimerInterval) { AutoReset = true };
            _timer.Elapsed += TimerElapsed;
            _timer.Start();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                if (_timer != null)
                {
                    _timer.Stop();
                    _timer.Elapsed -= TimerElapsed;
                    _timer.Dispose();
                }

                // Cleanse first releases elements with a disconnected data context; Flush then
                // calls Release for every element still in the collection.
                Cleanse();
                Flush();
            }
        }

        /// <summary>
        /// Sets immediate to true when the element was stored now. It sets immediate to false when
        /// the element is not loaded yet and only a Loaded handler was attached.
        /// </summary>
        protected void TryStore(FrameworkElement element, out bool immediate) 
        {
            if (!element.IsLoaded)
            {
                immediate = false;
                // Removing before adding keeps exactly one Loaded subscription however often this
                // runs. The weak event manager keeps the element's subscription from holding this
                // controller alive.
                WeakEventManager<FrameworkElement, RoutedEventArgs>.RemoveHandler(element, "Loaded", OnElementLoaded);
                WeakEventManager<FrameworkElement, RoutedEventArgs>.AddHandler(element, "Loaded", OnElementLoaded);
                return;
            }

            Store(element);
            immediate = true;
        }

        protected void Unstore(FrameworkElement element)
        {
            lock (Lock) 
            { 
                if (_elements.Contains(element)) { _elements.Remove(element); }
            }
        }

        protected bool IsStored(FrameworkElement element)
        {
            lock (Lock) { return _elements.Contains(element); }
        }

        protected T Retrieve(FrameworkElement element)
        {
            lock (Lock) { return _elements.GetRegisteredElement(element); }
        }

        protected void AddClickHandlers(FrameworkElement element)
        {
            if (element == null) { return; }

            lock (Lock)
            {
                if (!IsStored(element))
                {
                    bool immediate;
                    TryStore(element, out immediate);
                    // An element that is not loaded yet gets no click handler now; only the
                    // deferred Loaded handler is in place when this returns.
                    if (!immediate) { return; }
                }

                T wpfGazeElement = Retrieve(element);
                // An element that is already wired keeps its existing handler, so repeated calls
                // do not stack handlers.
                if (wpfGazeElement.ClickEventHandler != null) { return; }

                wpfGazeElement.ClickEventHandler = OnMouseClicked;
            }
        }

        protected void RemoveClickHandlers(FrameworkElement element)
        {
            if (element == null) { return; }

            lock (Lock)
            {
                if (!IsStored(element)) { return; }

                // Setting null makes the wrapper unsubscribe its current click handler.
                Retrieve(element).ClickEventHandler = null;
            }
        }

        /// <summary>
        /// Click handler shared by all wrappers. The sender is the element the handler was attached
        /// to, and it is passed on to the subclass's Click.
        /// </summary>
        private void OnMouseClicked(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;

            if (element != null)
            {
                Click(element);
            }
        }

        private void Store(FrameworkElement element)
        {
            lock (Lock)
            {
                // Register runs only for an element not already stored and before it joins the
                // collection, so a stored element is never registered twice while it stays stored.
                if (_elements.Contains(element)) { return; }

                Register(element);
                // Unloaded is watched so the element can be released when it leaves the visual
                // tree.
                element.Unloaded += OnRegisteredElementUnloaded;
                _elements.Add(element);
            }
        }

        /// <summary>
        /// Pushes each attached gaze property's current value through the abstract setters, then
        /// adds both region callbacks. IsActivatable is nullable with a null default, which is
        /// passed on as false; the others use their registered defaults. For example, an element
        /// with only DwellTime set to 500 gets false, false, an empty method, 500, false, a null
        /// command and a null parameter.
        /// </summary>
        private void ApplyState(FrameworkElement element)
        {
            if (element == null) { return; }

            SetIsActivatable(element, (bool?)element.GetValue(WpfRegionProperties.IsActivatableProperty) == true);
            SetIsGazeAware(element, (bool)element.GetValue(WpfRegionProperties.IsGazeAwareProperty));
            SetActivationMethod(element, (string)element.GetValue(WpfRegionProperties.ActivationMethodProperty));
            SetDwellTime(element, (int)element.GetValue(WpfRegionProperties.DwellTimeProperty));
            SetIsAlwaysInteractive(element, (bool)element.GetValue(WpfRegionProperties.IsAlwaysInteractiveProperty));
            SetActivatedCommand(element, (ICommand)element.GetValue(WpfRegionProperties.ActivatedCommandProperty));
            SetActivatedCommandParameter(element, element.GetValue(WpfRegionProperties.ActivatedCommandParameterProperty));

            // Both region callbacks are added on every load, whatever the two flags hold, so each
            // reload calls the add methods again.
            AddActivationCallback(element, WpfRegionProperties.RegionActivationCallback);
            AddHasGazeCallback(element, WpfRegionProperties.RegionHasGazeCallback);
        }

        private void OnElementLoaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null) { return; }

            // State is applied under Lock so that it does not overlap other locked work on the
            // element collection.
            lock (Lock) 
            { 
                ApplyState(element);
            }

            //  When element has been loaded - remove the loaded event handler 
            if (Application.Current != null)
            {
                // Removal goes through the dispatcher with Invoke, which waits for it to finish.
                // Without an application, the handler stays attached and runs again on later
                // loads.
                Application.Current.Dispatcher.Invoke(() => { WeakEventManager<FrameworkElement, RoutedEventArgs>.RemoveHandler(element, "Loaded", OnElementLoaded); }); 
            }
        }

        private void OnRegisteredElementUnloaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null) { return; }

            // The Unloaded subscription is swapped for a Loaded one, so an element that returns to
            // the tree has its state applied again. Release then lets the subclass drop it.
            element.Unloaded -= OnRegisteredElementUnloaded;
            WeakEventManager<FrameworkElement, RoutedEventArgs>.AddHandler(element, "Loaded", OnElementLoaded);
            Release(element);
        }

        private void TimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Cleanse();
        }

        private void Cleanse()
        {
            // Without a WPF application there is no dispatcher to run on, so no cleanup happens.
            if (System.Windows.Application.Current == null) { return; }

            // Invoke blocks the timer thread until the pass finishes on the UI thread, where
            // element properties such as DataContext may be read.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                List<FrameworkElement> elementsToRelease = new List<FrameworkElement>();
                lock (Lock)
                {
                    foreach (T registeredElement in _elements)
                    {
                        FrameworkElement element = registeredElement.Element;
                        if (element != null)
                        {
                            // DisconnectedSource is the sentinel WPF assigns as the DataContext of
                            // an item container detached from its items control, so such elements
                            // are collected for release.
                            if (element.DataContext == BindingOperations.DisconnectedSource)
                            {
                                elementsToRelease.Add(element);
                            }
                        }
                    }
                }
                // Release runs after the scan and outside the lock, going from the last collected
                // element to the first. Because the loop walks a separate list, Release can change
                // the collection without breaking an enumeration.
                for (int i = elementsToRelease.Count - 1; i >= 0; i--)
                {
                    Release(elementsToRelease[i]);
                }
                if (elementsToRelease.Count > 0)
                {
                    // A full garbage collection is forced only when at least one element was
                    // released.
                    System.GC.Collect();
                    return;
                }
            });
        }

        private void Flush()
        {
            lock (Lock)
            {
                // ToList takes a snapshot, so Release may remove entries from the collection while
                // the loop walks the copy in reverse.
                List<T> elementsToRelease = _elements.ToList();
                for (int i = elementsToRelease.Count - 1; i >= 0; i--)
                {
                    FrameworkElement element = elementsToRelease[i].Element;
                    Release(element);
                }
            }
        }
    }
}
