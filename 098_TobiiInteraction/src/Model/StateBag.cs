namespace Tobii.EyeX.Client
{
    /// <summary>
    /// The form of <see cref="TryGetStateValue{TValue}(out TValue, string[])"/> taking the whole dot-separated path.
    /// </summary>
    public partial class StateBag
    {
        public bool TryGetStateValue<TValue>(string statePath, out TValue value)
        {
            return TryGetStateValue(out value, statePath);
        }
    }
}
