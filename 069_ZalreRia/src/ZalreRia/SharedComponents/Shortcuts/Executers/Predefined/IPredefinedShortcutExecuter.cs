namespace ZalreRia.SharedComponents.Shortcuts.Executers.Predefined
{
    using Shortcuts.Predefined;

    public interface IPredefinedShortcutExecuter
    {
        bool Execute(PredefinedShortcut shortcut);
    }
}
