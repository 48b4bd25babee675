namespace ZalreRia.SharedComponents.Shortcuts.ProviderService
{
    /// <summary>
    /// An item replaced by a newer version of itself.
    /// </summary>
    public interface IUpdated<out T>
    {
        T OldShortcut { get; }

        T NewShortcut { get; }
    }
}
