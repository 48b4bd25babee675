namespace Tobii.GazeSelection.Common.Settings
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The process-wide settings, held in memory; SettingsStorageHandler loads them from and saves
    /// them to the settings file.
    /// </summary>
    public sealed class SettingsStore : ISettingsStore
    {
        private static readonly Lazy<SettingsStore> LazyInstance = new Lazy<SettingsStore>(() => new SettingsStore());

        private readonly object _lock = new object();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly Dictionary<string, Delegate> _listeners = new Dictionary<string, Delegate>();

        public static SettingsStore Instance
        {
            get { return LazyInstance.Value; }
        }

        public T GetValueOrDefault<T>(Setting<T> setting)
        {
            return (T)GetValueOrDefault((Setting)setting);
        }

        public void StoreValue<T>(Setting<T> setting, T value)
        {
            StoreValue((Setting)setting, value);
        }

        public void RegisterSettingsChangedListener<T>(Setting<T> setting, EventHandler<SettingsChangedEventArgs<T>> listener)
        {
            lock (_lock)
            {
                Delegate listeners;
                _listeners.TryGetValue(setting.Name, out listeners);
                _listeners[setting.Name] = Delegate.Combine(listeners, listener);
            }
        }

        public object GetValueOrDefault(Setting setting)
        {
            lock (_lock)
            {
                object value;
                return _values.TryGetValue(setting.Name, out value) ? value : setting.DefaultValue;
            }
        }

        /// <summary>
        /// Listeners are called only when the value differs from the one before.
        /// </summary>
        public void StoreValue(Setting setting, object value)
        {
            object oldValue;
            Delegate listeners;
            lock (_lock)
            {
                oldValue = GetValueOrDefault(setting);
                _values[setting.Name] = value;
                _listeners.TryGetValue(setting.Name, out listeners);
            }

            if (listeners != null && !Equals(oldValue, value))
            {
                var argsType = typeof(SettingsChangedEventArgs<>).MakeGenericType(setting.ValueType);
                listeners.DynamicInvoke(this, Activator.CreateInstance(argsType, oldValue, value));
            }
        }
    }
}
