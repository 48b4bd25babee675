using System;

namespace Tobii.EyeX.Common.Events
{
    /// <summary>
    /// Event data that carries one value.
    /// </summary>
    public class GenericEventArgs<T> : EventArgs
    {
        public GenericEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
