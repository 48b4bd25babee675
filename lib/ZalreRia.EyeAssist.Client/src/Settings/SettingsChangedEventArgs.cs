namespace ZalreRia.EyeAssist.Client.Settings
{
    using System;

    /// <summary>
    /// A setting's new value.
    /// </summary>
    public class SettingsChangedEventArgs<T> : EventArgs
    {
        public SettingsChangedEventArgs(T newValue)
        {
            NewValue = newValue;
        }

        public T NewValue { get; private set; }
    }

    /// <summary>
    /// A setting's new value as the server stores it (text).
    /// </summary>
    public class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }
    }
}
