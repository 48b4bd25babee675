namespace ZalreRia.SharedComponents.Shortcuts.Predefined
{
    /// <summary>
    /// A shortcut that runs a predefined system action.
    /// </summary>
    public class PredefinedShortcut : Shortcut
    {
        public IPredefinedAction Action { get; set; }

        public override bool Equals(IShortcut other)
        {
            var otherPredefinedShortcut = other as PredefinedShortcut;
            return otherPredefinedShortcut != null && Id.Equals(otherPredefinedShortcut.Id) && Equals(Action, otherPredefinedShortcut.Action);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IShortcut);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode() + (Action != null ? Action.GetHashCode() : 0);
        }
    }
}
