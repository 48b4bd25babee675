namespace ZalreRia.SharedComponents.Shortcuts.ProviderService
{
    /// <summary>
    /// An item that moved from one place in a list to another.
    /// </summary>
    public interface IMoved<out T>
    {
        T Shortcut { get; }

        int OldIndex { get; }

        int NewIndex { get; }
    }
}
