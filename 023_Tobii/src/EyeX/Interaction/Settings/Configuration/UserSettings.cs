/*
 * Central settings store. It reads and writes string values through an ISettingsProvider, caches
 * reads, supplies [Setting] attribute defaults for unset keys, and owns the typed settings groups,
 * which each call back into it. When the provider raises SettingsUpdated, the cache is cleared.
 * Per-key callbacks then fire for keys whose raw value differs from the last one seen, and event
 * subscribers are notified. All of these are queued onto the dispatcher of the thread that
 * registered them, and one lock guards the listener tables and the cache fill.
 */
namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Windows.Threading;
    using Caliburn.Micro;
    using Common.Extensions;
    using Tobii.Common.Logging;
    using Framework;

    public class UserSettings : Common.DisposableBase, IUserSettings
    {
        /// <summary>
        /// Holds resolved values by key, including defaults for unset keys; it is cleared entirely
        /// on any provider update or full reset.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _cache = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Per-key change callbacks, each list holding the raw provider value it was last compared
        /// against.
        /// </summary>
        private readonly IDictionary<string, ListenerCallbackList> _listeners = new Dictionary<string, ListenerCallbackList>();
        /// <summary>
        /// Filled by ExcludeSettingFromReset and handed to the provider's Reset on a full reset.
        /// </summary>
        private readonly IList<string> _excludedSettingsFromReset = new List<string>();

        /// <summary>
        /// Event subscribers keyed by handler, each paired with the dispatcher of the thread that
        /// subscribed, so the handler is called back on that thread.
        /// </summary>
        private readonly IDictionary<EventHandler<SettingsUpdatedEventArgs>, Dispatcher> _settingsUpdatedListeners =
            new Dictionary<EventHandler<SettingsUpdatedEventArgs>, Dispatcher>();
        /// <summary>
        /// Guards _listeners, _settingsUpdatedListeners and the cache fill in GetSetting; cache
        /// hits and SetSetting run outside it.
        /// </summary>
        private readonly object _lock = new object();

        private ISettingsProvider _settingsProvider;

        public UserSettings(ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
            // The provider is set before the groups are built because each group constructor
            // receives this instance, and ExposeSettings subscribes to SettingsUpdated there.
            _settingsProvider.SettingsUpdated += OnSettingsUpdated;

            Touchpad = new TouchpadSettings(this);
            EyeCorners = new EyeCornersSettings(this);
            CursorAcceleration = new CursorAccelerationSettings(this);
            GazeSelect = new GazeSelectSettings(this);
            Accelerator = new AcceleratorSettings(this);
            PopupDismiss = new PopupDismissSettings(this);
            Expose = new ExposeSettings(this);
            Tutorials = new TutorialsSettings(this);
            QuickMenu = new QuickMenuSettings(this);
            KeyboardMouseClick = new KeyboardMouseClickSettings(this);
            GazeManager = new GazeManagerSettings(this);
            Speech = new SpeechSettings(this);
            SmallItemClick = new SmallItemClickSettings(this);
            InputRedirection = new InputRedirectionSettings(this);
            Chrome = new ChromeAcceleratorSettings(this);
            Presence = new PresenceSettings(this);
            TaskbarExtender = new TaskbarExtenderSettings(this);
            GenericScrolling = new GenericScrollingSettings(this);
            WindowSwitch = new WindowSwitchSettings(this);
            DesktopSwitch = new DesktopSwitchSettings(this);
            KeyboardLight = new KeyboardLightSettings(this);
            JustType = new JustTypeSettings(this);
            WindowsCore = new WindowsCoreSettings(this);
            HubSettings = new HubSettings(this);
            PersistentSettings = new PersistentSettings(this);
            PowerPresencePocSettings = new PowerPresencePocSettings(this);
        }

        /// <summary>
        /// Builds an instance over a RegistrySettingsProvider for the fixed EyeX key path.
        /// </summary>
        public static UserSettings Create()
        {
            return new UserSettings(new RegistrySettingsProvider("SOFTWARE\\Tobii\\EyeX"));
        }

        public event EventHandler<SettingsUpdatedEventArgs> SettingsUpdated
        {
            add
            {
                // The add accessor runs on the subscriber's thread, so
                // Dispatcher.CurrentDispatcher captures that thread's dispatcher, creating one if
                // none exists. A thread whose dispatcher never runs never receives the event.
                lock (_lock)
                {
                    // Adding the same delegate again keeps the first dispatcher, and a single
                    // remove drops it entirely.
                    if (!_settingsUpdatedListeners.ContainsKey(value))
                    {
                        _settingsUpdatedListeners[value] = Dispatcher.CurrentDispatcher;
                    }
                }
            }
            remove
            {
                lock (_lock)
                {
                    _settingsUpdatedListeners.Remove(value);
                }
            }
        }

        public TouchpadSettings Touchpad { get; private set; }
        public EyeCornersSettings EyeCorners { get; private set; }
        public CursorAccelerationSettings CursorAcceleration { get; private set; }
        public ExposeSettings Expose { get; private set; }
        public GazeSelectSettings GazeSelect { get; private set; }
        public IAcceleratorSettings Accelerator { get; private set; }
        public IPopupDismissSettings PopupDismiss { get; private set; }
        public TutorialsSettings Tutorials { get; private set; }
        public QuickMenuSettings QuickMenu { get; private set; }
        public KeyboardMouseClickSettings KeyboardMouseClick { get; private set; }
        public GazeManagerSettings GazeManager { get; private set; }
        public SpeechSettings Speech { get; private set; }
        
        public ISmallItemClickSettings SmallItemClick { get; private set; }
        public InputRedirectionSettings InputRedirection { get; private set; }
        public ChromeAcceleratorSettings Chrome { get; private set; }
        public PresenceSettings Presence { get; private set; }
        public TaskbarExtenderSettings TaskbarExtender { get; private set; }
        public GenericScrollingSettings GenericScrolling { get; private set; }
        public WindowSwitchSettings WindowSwitch { get; private set; }
        public DesktopSwitchSettings DesktopSwitch { get; private set; }
        public KeyboardLightSettings KeyboardLight { get; private set; }
        public JustTypeSettings JustType { get; private set; }
        public WindowsCoreSettings WindowsCore { get; private set; }

        public HubSettings HubSettings { get; private set; }
        public PersistentSettings PersistentSettings { get; private set; }
        public PowerPresencePocSettings PowerPresencePocSettings { get; private set; }

        [Setting("True")]
        public bool TransmitUsageData
        {
            get { return Convert.ToBoolean(GetSetting<bool>(x => x.TransmitUsageData)); }
            set { SetSetting<bool>(x => x.TransmitUsageData, value.ToString()); }
        }

        [Setting("True")]
        public bool TransmitLogging
        {
            get { return Convert.ToBoolean(GetSetting<bool>(x => x.TransmitLogging)); }
            set { SetSetting<bool>(x => x.TransmitLogging, value.ToString()); }
        }

        /// <summary>
        /// The empty default makes an unset language read as "" rather than null.
        /// </summary>
        [Setting("")]
        public string UiLanguage
        {
            get { return GetSetting<string>(x => x.UiLanguage); }
            set { SetSetting<string>(x => x.UiLanguage, value); }
        }

        [Setting("False")]
        public bool EnableSnapshotRecorder
        {
            get { return Convert.ToBoolean(GetSetting<bool>(x => x.EnableSnapshotRecorder)); }
            set { SetSetting<bool>(x => x.EnableSnapshotRecorder, value.ToString()); }
        }

        [Setting("")]
        public string StatisticsTestGroup
        {
            get { return GetSetting<string>(x => x.StatisticsTestGroup); }
        }

        [Setting("True")]
        public bool EnableSwitchWindow
        {
            get { return Convert.ToBoolean(GetSetting<bool>(x => x.EnableSwitchWindow)); }
        }

        /// <summary>
        /// On the first registration for a key, creates its listener list and seeds OldValue with
        /// the raw provider value at that moment (null if unset). It then adds the callback with
        /// the caller's dispatcher. Callbacks fire only from OnSettingsUpdated and only when that
        /// raw value changes; they never fire at registration.
        /// </summary>
        public void RegisterForChangeOf<T>(Expression<Func<IUserSettings, T>> property, Action callback)
        {
            string setting = SettingsUtils.BuildSettingKeyFromExpression<T>(property);

            lock (_lock)
            {
                var listenerList = _listeners.ContainsKey(setting) ? _listeners[setting] : null;
                if (listenerList == null)
                {
                    listenerList = new ListenerCallbackList(_settingsProvider.GetBy(setting));
                    _listeners[setting] = listenerList;
                }

                listenerList.Callbacks.Add(new ListenerCallbackInfo(callback, Dispatcher.CurrentDispatcher));
            }
        }

        /// <summary>
        /// Wraps the two actions into one change callback that re-reads the boolean and runs
        /// trueAction or falseAction on the registering thread's dispatcher. With
        /// triggerActionImmediately, only trueAction can run at once, synchronously, and only if
        /// the setting reads true; that call is outside the try, so a parse failure there reaches
        /// the caller.
        /// </summary>
        public void RegisterTogglerFor(Expression<Func<IUserSettings, bool>> property, Action trueAction, Action falseAction, bool triggerActionImmediately = false)
        {
            RegisterForChangeOf(property, () =>
                {
                    try
                    {
                        // Invoking the compiled expression on this instance goes through the typed
                        // getter, so the cache, the default and Convert.ToBoolean all apply; a
                        // value that does not parse throws and is logged below.
                        if (property.Compile().Invoke(this))
                        {
                            trueAction();
                        }
                        else
                        {
                            falseAction();
                        }
                    }
                    catch (Exception x)
                    {
                        // Fetches the raw string again so that the log shows the value that failed
                        // to parse.
                        this.LogError(String.Format("Parsing from setting crashed but investigate why {0}",
                                                    GetSetting(property)), x);
                    }
                });

            // Perform the action immediately if the setting is on
            if (triggerActionImmediately && property.Compile().Invoke(this)) trueAction();
        }

        /// <summary>
        /// Turns the lambda into its key, and the lambda's member also supplies the [Setting]
        /// default.
        /// </summary>
        public string GetSetting<T>(Expression<Func<IUserSettings, T>> property)
        {
            string setting = SettingsUtils.BuildSettingKeyFromExpression<T>(property);
            return GetSetting(setting, property);
        }

        /// <summary>
        /// Resolves a value in this order: cache, then provider, then the [Setting] attribute on
        /// the member the expression selects, and caches the first non-null result. With no stored
        /// value and no attribute it returns null and caches nothing, so every later call asks the
        /// provider again.
        /// </summary>
        public string GetSetting<T, TResult>(string key, Expression<Func<T, TResult>> property)
        {
            string cached;
            // Lock-free path for cache hits; only misses take the lock.
            if (_cache.TryGetValue(key, out cached))
            {
                return cached;
            }

            lock (_lock)
            {
                string val = GetSetting(key);

                if (val != null)
                {
                    _cache[key] = val;
                    return val;
                }
                else
                {
                    // Example: with ExposeSettings.MoveSuppressionTime unset, the provider gives
                    // null, so its "1500" default is returned and cached.
                    var attribute = property.GetMemberInfo().GetCustomAttribute<SettingAttribute>();
                    if (attribute == null)
                    {
                        return null;
                    }

                    _cache[key] = attribute.DefaultValue;

                    return attribute.DefaultValue;
                }
            }
        }

        /// <summary>
        /// Raw provider read with no cache and no default; the cached path treats a null result as
        /// unset.
        /// </summary>
        public string GetSetting(string key)
        {
            return _settingsProvider.GetBy(key);
        }

        public IDictionary<string, string> GetSettings(string rootKey)
        {
            return _settingsProvider.GetByRoot(rootKey);
        }

        /// <summary>
        /// Callers pass the value already formatted as a string; boolean properties pass
        /// value.ToString().
        /// </summary>
        public void SetSetting<T>(Expression<Func<IUserSettings, T>> property, string value)
        {
            string setting = SettingsUtils.BuildSettingKeyFromExpression<T>(property);
            SetSetting(setting, value);
        }

        public void SetSetting(string key, string value)
        {
            // Updates only keys already cached, keeping the cache in step with the store without
            // adding values that were never read.
            if (_cache.ContainsKey(key))
            {
                _cache[key] = value;
            }

            // Writes only when the stored raw value differs; whether a write raises
            // SettingsUpdated depends on the provider.
            if (_settingsProvider.GetBy(key) != value)
            {
                _settingsProvider.Set(key, value);
            }
        }

        /// <summary>
        /// Drops the cache entry after the provider reset so the next read goes back to the
        /// provider or the default.
        /// </summary>
        public void Reset(string key)
        {
            _settingsProvider.Reset(key);

            _cache.Remove(key);
        }

        /// <summary>
        /// The whole cache is emptied, including entries for excluded keys, which are simply read
        /// again when needed.
        /// </summary>
        public void Reset()
        {
            _settingsProvider.Reset(_excludedSettingsFromReset);
            _cache.Clear();
        }

        public void ExcludeSettingFromReset(string settingKey)
        {
            _excludedSettingsFromReset.Add(settingKey);
        }

        /// <summary>
        /// Detaches OnSettingsUpdated before disposing the provider, then nulls the field. Of the
        /// settings groups, only Accelerator is disposed here.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            if (_settingsProvider != null)
            {
                _settingsProvider.SettingsUpdated -= OnSettingsUpdated;
                var disposable = _settingsProvider as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
                _settingsProvider = null;
            }
            Accelerator.Dispose();
            base.DisposeManagedResources();
        }

        private void OnSettingsUpdated(object sender, SettingsUpdatedEventArgs args)
        {
            lock (_lock)
            {
                // Cleared first so that callbacks and subscribers, which run later on their
                // dispatchers, read fresh values.
                _cache.Clear();

                // Check if the listener setting has changed, and if so, notify the 
                // Listener to take appropriate action that reflects these chanages.
                foreach (var setting in _listeners)
                {
                    // Compares raw provider values rather than defaults, so a key going from unset
                    // (null) to "False" still counts as a change and queues its callbacks.
                    var newValue = _settingsProvider.GetBy(setting.Key);
                    var listenerList = setting.Value;
                    if (listenerList.OldValue != newValue)
                    {
                        InvokeListenerCallbacks(listenerList);
                        // Recording the new value means a later update with the same value queues
                        // nothing.
                        setting.Value.OldValue = newValue;
                    }
                }
            }

            // Notify interested parties.
            InvokeSettingsUpdatedListeners(args);
        }

        /// <summary>
        /// Copies the subscriber table under the lock and queues each handler outside it, so a
        /// concurrent add or remove does not change the table being enumerated.
        /// </summary>
        private void InvokeSettingsUpdatedListeners(SettingsUpdatedEventArgs args)
        {
            IDictionary<EventHandler<SettingsUpdatedEventArgs>, Dispatcher> settingsUpdatedListeners;
            lock (_lock)
            {
                settingsUpdatedListeners = new Dictionary<EventHandler<SettingsUpdatedEventArgs>, Dispatcher>(_settingsUpdatedListeners);
            }

            foreach (var listener in settingsUpdatedListeners)
            {
                // Queued asynchronously at Send priority on each subscriber's own dispatcher, with
                // this instance as the sender.
                listener.Value.BeginInvoke(listener.Key, DispatcherPriority.Send, this, args);
            }
        }

        /// <summary>
        /// Called under _lock from OnSettingsUpdated; BeginInvoke only queues, so no callback runs
        /// inside the lock.
        /// </summary>
        private void InvokeListenerCallbacks(ListenerCallbackList listeners)
        {
            foreach (var info in listeners.Callbacks)
            {
                info.Dispatcher.BeginInvoke(info.Callback, DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// Holds the callbacks for one key and the raw value last seen for it.
        /// </summary>
        private class ListenerCallbackList
        {
            public ListenerCallbackList(string oldValue)
            {
                Callbacks = new List<ListenerCallbackInfo>();
                OldValue = oldValue;
            }

            public IList<ListenerCallbackInfo> Callbacks { get; private set; }
            public string OldValue { get; set; }
        }

        /// <summary>
        /// One change callback together with the dispatcher it must run on.
        /// </summary>
        private class ListenerCallbackInfo
        {
            public ListenerCallbackInfo(Action callback, Dispatcher dispatcher)
            {
                Callback = callback;
                Dispatcher = dispatcher;
            }

            public Action Callback { get; private set; }
            public Dispatcher Dispatcher { get; private set; }
        }
    }
}
