namespace ZalreRia.SharedComponents.EventArgs
{
    /// <summary>
    /// Event arguments carrying a single value.
    /// </summary>
    public class GenericEventArgs<T> : System.EventArgs
    {
        public GenericEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
