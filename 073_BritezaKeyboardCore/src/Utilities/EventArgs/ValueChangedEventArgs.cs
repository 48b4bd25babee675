namespace Briteza.Keyboard.Core.Utilities.EventArgs
{
    /// <summary>
    /// Event data carrying a value before and after a change.
    /// </summary>
    public class ValueChangedEventArgs<T> : System.EventArgs
    {
        public ValueChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; }

        public T NewValue { get; }
    }
}
