namespace ZalreRia.SharedComponents.Shortcuts.Predefined
{
    /// <summary>
    /// A system action a predefined shortcut runs.
    /// </summary>
    public interface IPredefinedAction
    {
        string Name { get; }
    }
}
