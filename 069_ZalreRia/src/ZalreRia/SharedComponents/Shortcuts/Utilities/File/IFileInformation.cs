namespace ZalreRia.SharedComponents.Shortcuts.Utilities.File
{
    /// <summary>
    /// A file, or a .lnk shortcut with what its link holds.
    /// </summary>
    public interface IFileInformation
    {
        string Name { get; }

        string Path { get; }

        string IconPath { get; }

        /// <summary>
        /// The target of a shortcut; null for other files.
        /// </summary>
        string TargetPath { get; }

        string Extension { get; }

        string Arguments { get; }

        string Version { get; }

        bool IsShortcut { get; }
    }
}
