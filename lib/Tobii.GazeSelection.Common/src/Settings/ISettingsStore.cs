namespace Tobii.GazeSelection.Common.Settings
{
    using System;

    /// <summary>
    /// The application's settings by name.
    /// </summary>
    public interface ISettingsStore
    {
        /// <summary>
        /// The stored value of the setting, or its default when none is stored.
        /// </summary>
        T GetValueOrDefault<T>(Setting<T> setting);

        void StoreValue<T>(Setting<T> setting, T value);

        /// <summary>
        /// <paramref name="listener"/> is called each time another value of the setting is stored.
        /// </summary>
        void RegisterSettingsChangedListener<T>(Setting<T> setting, EventHandler<SettingsChangedEventArgs<T>> listener);

        /// <summary>
        /// The stored value or default of any setting, untyped (for storage).
        /// </summary>
        object GetValueOrDefault(Setting setting);

        void StoreValue(Setting setting, object value);
    }
}
