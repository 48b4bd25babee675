namespace ZalreRia.SharedComponents.Shortcuts.Executers.Key
{
    using Shortcuts.Key;

    public interface IKeyShortcutExecuter
    {
        bool Execute(KeyShortcut shortcut);
    }
}
