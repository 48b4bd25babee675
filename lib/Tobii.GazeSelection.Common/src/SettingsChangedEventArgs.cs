namespace Tobii.GazeSelection.Common
{
    using System;

    public class SettingsChangedEventArgs<T> : EventArgs
    {
        public SettingsChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }
}
