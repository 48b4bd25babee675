// Stands in for the IWshShortcut interface of the Windows Script Host object model (COM, wshom.ocx).
namespace IWshRuntimeLibrary
{
    /// <summary>
    /// A shell shortcut (.lnk file).
    /// </summary>
    public interface IWshShortcut
    {
        string TargetPath { get; set; }

        string Arguments { get; set; }

        string WorkingDirectory { get; set; }

        /// <summary>
        /// The icon as "path,index".
        /// </summary>
        string IconLocation { get; set; }

        void Save();
    }
}
