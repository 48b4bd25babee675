namespace EyeXFramework
{
    /// <summary>
    /// The value of an engine state as the host last received it; not valid until the engine has sent it.
    /// </summary>
    /// <typeparam name="T">The state type.</typeparam>
    public sealed class EyeXEngineStateValue<T>
    {
        public EyeXEngineStateValue(T value)
        {
            Value = value;
            IsValid = true;
        }

        private EyeXEngineStateValue()
        {
        }

        public static EyeXEngineStateValue<T> Invalid => new EyeXEngineStateValue<T>();

        public T Value { get; private set; }

        public bool IsValid { get; private set; }
    }
}
