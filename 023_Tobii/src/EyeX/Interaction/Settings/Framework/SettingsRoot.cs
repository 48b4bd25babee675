using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.VisualStudio.Threading;
using Tobii.EyeX.Interaction.Settings.Structure;

namespace Tobii.EyeX.Interaction.Settings.Framework
{
    public abstract class SettingsRoot : SettingsBase, ISettingsRoot, IDisposable
    {
        /// <summary>
        ///     Cache of setting values, keyed on the setting key.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _cache = new ConcurrentDictionary<string, string>();

        /// <summary>
        ///     Lists over all setting change listeners. The key is the key of the setting.
        /// </summary>
        private readonly IDictionary<string, ListenerCallbackList> _settingChangedListeners = new Dictionary<string, ListenerCallbackList>();
        /// <summary>
        /// Lock used to synchronize access to internal state and <see cref="_settingChangedListeners"/></summary>
        private readonly object _listenersLock = new object();
        /// <summary>
        /// Factory able to give a list of <see cref="ISettingsProvider"/>s in right priority order.</summary>
        private readonly ISettingsProvidersFactory _settingsProvidersFactory;
        /// <summary>
        ///     A class that provides settings saving and loading. Can be extended to be able to create
        ///     new types of providers.
        /// </summary>
        private readonly Lazy<IList<ISettingsProvider>> _settingsProvidersLazy;
        /// <summary>
        /// Lazy structure element</summary>
        private readonly Lazy<SettingsStructure> _structure;
        /// <summary>
        /// The event that is fired when settings is updated. Subscribers will get notifications about any update from any resource.
        /// They can then query <see cref="SettingsUpdatedEventArgs"/> to see what keys in particular are updated.</summary>
        private AsyncEventHandler<SettingsUpdatedEventArgs> _settingsUpdatedListeners;
        /// <summary>
        ///     If disposed is 1 when "this" has been disposed. The code will end gracefully if Dispose is
        ///     called multiple times.
        /// </summary>
        private int _isDisposed;

        /// <summary>
        /// Passes null as Root, so the root overrides the property accessors to avoid the null-root
        /// exception. Providers and structure are created lazily on first use.
        /// </summary>
        protected SettingsRoot(ISettingsProvidersFactory settingsProvidersFactory) : base(null)
        {
            _settingsProvidersFactory = settingsProvidersFactory;
            _settingsProvidersLazy = new Lazy<IList<ISettingsProvider>>(ProvidersValueFactory);
            _structure = new Lazy<SettingsStructure>(() => new SettingsStructure(this));
        }

        public event AsyncEventHandler<SettingsUpdatedEventArgs> SettingsUpdated
        {
            add
            {
                // Ensure the lazy set is populated so that subscribers to SettingsUpdated
                // start to get notifications from the settings provider.
                _ = _settingsProvidersLazy.Value;

                lock (_listenersLock)
                {
                    _settingsUpdatedListeners += value;
                }
            }
            remove
            {
                lock (_listenersLock)
                {
                    _settingsUpdatedListeners -= value;
                }
            }
        }

        /// <summary>
        ///     Provides information about the overall structure of the settings.
        /// </summary>
        public SettingsStructure Structure => _structure.Value;

        /// <summary>
        ///     Resets all settings that are not persistent.
        /// </summary>
        public void Reset()
        {
            // Collects the full keys of persistent settings. Providers use them as prefixes to
            // keep when resetting.
            var excludedSettingsKeys = Structure.Settings.Values
                .SelectMany(settingsNode =>
                    settingsNode.Type.GetProperties()
                        .Select(property => new {Property = property, Attribute = property.GetCustomAttribute<SettingAttribute>()})
                        .Where(propAttr => propAttr.Attribute != null && propAttr.Attribute.IsPersistent)
                        .Select(propAttr => Structure.GetSettingInfo(settingsNode.Type, propAttr.Property.Name).Key)
                ).ToList();
            foreach (var provider in _settingsProvidersLazy.Value)
            {
                provider.Reset(excludedSettingsKeys);
            }
            // The cache is cleared after the providers so that later reads fetch fresh values.
            // Listeners are not notified by this method.
            _cache.Clear();
        }

        public virtual void Dispose()
        {
            // Only the first call disposes. Dispose also forces provider creation if it has not
            // happened yet.
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 1)
            {
                return;
            }
            foreach (var provider in _settingsProvidersLazy.Value)
            {
                if (provider != null)
                {
                    provider.SettingsUpdated -= OnSettingsProviderUpdated;
                    (provider as IDisposable)?.Dispose();
                }
            }
        }

        [Setting("False")]
        public bool EmulationEnabled
        {
            get { return Convert.ToBoolean(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString()); }
        }

        protected override string GetPropertyValue([CallerMemberName] string propertyName = null)
        {
            return GetSettingValue(GetType(), propertyName);
        }

        protected override void SetPropertyValue(string value, [CallerMemberName] string propertyName = null)
        {
            SetSettingValue(GetType(), propertyName, value);
        }

        /// <summary>
        ///     Gets the value of a certain setting.
        /// </summary>
        /// <param name="containingType">The type of the class containing the setting.</param>
        /// <param name="propertyName">The name of the setting.</param>
        /// <returns>The value of the setting.</returns>
        internal string GetSettingValue(Type containingType, string propertyName)
        {
            var settingInfo = Structure.GetSettingInfo(containingType, propertyName);
            var defaultValue = settingInfo.Attribute.DefaultValue;

            // This reads EmulationEnabled itself, which is not emulated, so there is no recursion.
            if (settingInfo.Attribute.IsEmulatedValue && !EmulationEnabled)
            {
                return null;
            }

            var key = settingInfo.Key;
            // Defaults are cached too, so a missing value is looked up in the providers only once
            // until the cache is cleared.
            if (_cache.TryGetValue(key, out var cachedValue))
            {
                return cachedValue;
            }
            var firstNonNullValue = GetSettingValueFromProvidersList(settingInfo);
            if (firstNonNullValue != null)
            {
                _cache[key] = firstNonNullValue;
                return firstNonNullValue;
            }
            _cache[key] = defaultValue;
            return defaultValue;
        }

        /// <summary>
        ///     Sets a value for a setting.
        /// </summary>
        /// <param name="containingType">The type of the class containing the setting.</param>
        /// <param name="propertyName">The name of the setting.</param>
        /// <param name="value">The value of the setting.</param>
        internal void SetSettingValue(Type containingType, string propertyName, string value)
        {
            var settingInfo = Structure.GetSettingInfo(containingType, propertyName);
            var key = settingInfo.Key;
            // Only keys that are already cached are updated. Otherwise the next read goes to the
            // providers.
            if (_cache.ContainsKey(key))
            {
                _cache[key] = value;
            }
            foreach (var provider in _settingsProvidersLazy.Value)
            {
                // Every provider whose stored value differs gets the value, so a write lands in
                // all of them, not just the first.
                if (provider.Get(key) != value)
                {
                    provider.Set(key, value);
                }
            }
        }

        /// <summary>
        ///     Registers a callback which will be called when a specific setting is changed.
        /// </summary>
        /// <param name="containingType">The type of the class containing the setting.</param>
        /// <param name="propertyName">The name of the setting.</param>
        /// <param name="callback">The callback to invoke.</param>
        internal void RegisterForChangeOf(Type containingType, string propertyName, Action callback)
        {
            lock (_listenersLock)
            {
                // Runs GetSettingValue under the lock, so the first registration records the
                // current value as the baseline for change detection.
                var settingInfo = Structure.GetSettingInfo(containingType, propertyName);
                ListenerCallbackList listenerListObj;
                if (!_settingChangedListeners.ContainsKey(settingInfo.Key))
                {
                    listenerListObj = new ListenerCallbackList(GetSettingValue(containingType, propertyName), settingInfo);
                    _settingChangedListeners[settingInfo.Key] = listenerListObj;
                }
                else
                {
                    listenerListObj = _settingChangedListeners[settingInfo.Key];
                }
                // Captures the calling thread's dispatcher. On a thread without one, this creates
                // a new dispatcher that may never run its queue.
                listenerListObj.Callbacks.Add(new ListenerCallbackInfo(callback, Dispatcher.CurrentDispatcher));
            }
        }

        /// <summary>
        ///     Unregisters a callback which was previously registered via
        ///     <see cref="RegisterForChangeOf" />.
        /// </summary>
        /// <param name="containingType">The type of the class containing the setting.</param>
        /// <param name="propertyName">The name of the setting.</param>
        /// <param name="callback">The callback to remove.</param>
        internal void UnregisterForChangeOf(Type containingType, string propertyName, Action callback)
        {
            lock (_listenersLock)
            {
                var settingInfo = Structure.GetSettingInfo(containingType, propertyName);
                if (!_settingChangedListeners.ContainsKey(settingInfo.Key))
                {
                    return;
                }
                var settingsChangedInfo = _settingChangedListeners[settingInfo.Key];
                // Removes every registration of the same delegate.
                settingsChangedInfo.Callbacks.Where(t => t.Callback == callback).ToList().ForEach(item => { settingsChangedInfo.Callbacks.Remove(item); });
                if (settingsChangedInfo.Callbacks.Count == 0)
                {
                    _settingChangedListeners.Remove(settingInfo.Key);
                }
            }
        }

        /// <summary>
        ///     Checks whether the value is default or not.
        /// </summary>
        /// <param name="containingType">The type of the class containing the setting.</param>
        /// <param name="propertyName">The name of the setting.</param>
        internal bool IsDefaultValue(Type containingType, string propertyName)
        {
            var settingInfo = Structure.GetSettingInfo(containingType, propertyName);
            if (settingInfo.Attribute.IsEmulatedValue && !EmulationEnabled)
            {
                return false;
            }
            // The value is default only when no provider, through either key, has one. A value
            // equal to the default still counts as non-default.
            return (GetSettingValueFromProvidersList(settingInfo) == null);
        }

        private IList<ISettingsProvider> ProvidersValueFactory()
        {
            // Each provider is subscribed once, when the lazy list is built.
            var providers = _settingsProvidersFactory.CreatePrioritizedProviders();
            foreach (var provider in providers)
            {
                provider.SettingsUpdated += OnSettingsProviderUpdated;
            }

            return providers;
        }

        /// <summary>
        ///     Gets a setting from the containing setting providers. If none of the setting providers
        ///     contains the setting, null is returned.
        /// </summary>
        private string GetSettingValueFromProvidersList(SettingInfo settingInfo)
        {
            return _settingsProvidersLazy.Value
                .Select(provider => GetSettingValueFromSingleProvider(provider, settingInfo.Key, settingInfo.Attribute.SecondaryKey))
                .FirstOrDefault(t => t != null);
        }

        /// <summary>
        ///     Gets a setting value from a specific <see cref="ISettingsProvider" />, possibly using the
        ///     secondary key as a fallback.
        /// </summary>
        /// <param name="provider">The setting provider</param>
        /// <param name="key">The key</param>
        /// <param name="secondaryKey">The secondary key</param>
        private string GetSettingValueFromSingleProvider(ISettingsProvider provider, string key, string secondaryKey)
        {
            var value = provider.Get(key);
            if (value != null)
            {
                return value;
            }

            // The object may contain a secondary key as a design decision. This is for easier implementation of
            // settings providers such as BrandingConfigSettingsProvider, which does not implement the concept
            // of root setting. I.e., we can provide a secondary key in the settings attribute and thus support the
            // BrandingConfigSettingsProvider by providing default values for the given setting.
            if (secondaryKey != null && provider.HasSecondaryKeySupport)
            {
                return provider.Get(secondaryKey);
            }
            return null;
        }

        /// <summary>
        /// The cache is cleared for any provider update, since the args are not used to narrow
        /// which keys changed.
        /// </summary>
        private async Task OnSettingsProviderUpdated(object sender, SettingsUpdatedEventArgs args)
        {
            // Make lock as small as possible by acquiring a copy of the collections and then release
            // the lock. In addition, avoid concurrency issues by avoiding interaction with shared
            // mutable objects outside the lock. 
            List<ListenerCallbackList> callbackLists;
            AsyncEventHandler<SettingsUpdatedEventArgs> updateListeners;
            lock (_listenersLock)
            {
                updateListeners = _settingsUpdatedListeners;

                callbackLists = _settingChangedListeners.Values.ToList();   // Materialize list of ListenersCallbackList. They have setting info's so we get access to key and property name which are required.
            }

            _cache.Clear();

            foreach (var callbackList in callbackLists) // Here we no longer operate within the lock itself.
            {
                // Recomputed for every listened key, which also refills the cache.
                var newValue = GetSettingValue(callbackList.SettingInfo.ContainingType, callbackList.SettingInfo.PropertyName);
                if (callbackList.OldValue != newValue)
                {
                    ListenerCallbackInfo[] callbacks;
                    lock (_listenersLock)
                    {
                        callbacks = callbackList.Callbacks.ToArray();
                    }
                    foreach (var callback in callbacks)
                    {
                        InvokeListenerDispatcher(callback.Dispatcher, callback.Callback);
                    }
                    callbackList.OldValue = newValue;
                }
            }
            if (updateListeners != null)
            {
                await updateListeners.InvokeAsync(this, args); // Let subscribers know about SettingsUpdated.
            }
        }

        /// <summary>
        /// Invokes a listener callback on its dispatcher, synchronously if called on the dispatcher's thread, otherwise asynchronously.</summary>
        private void InvokeListenerDispatcher(Dispatcher dispatcher, Delegate delegateToCall, params object[] args)
        {
            // Invoke runs synchronously on the owning thread. Otherwise BeginInvoke queues the
            // call, so callbacks may run after this method returns.
            if (dispatcher.Thread == Thread.CurrentThread)
            {
                dispatcher.Invoke(delegateToCall, DispatcherPriority.Send, args);
            }
            else
            {
                dispatcher.BeginInvoke(delegateToCall, DispatcherPriority.Send, args);
            }
        }
    }
}
