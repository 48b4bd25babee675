namespace ZalreRia.SharedComponents.Shortcuts.Executers.File
{
    using Shortcuts.File;

    public interface IFileShortcutExecuter
    {
        bool Execute(FileShortcut fileShortcut);
    }
}
