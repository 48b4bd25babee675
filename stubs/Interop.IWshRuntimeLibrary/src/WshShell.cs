// Stands in for the WshShell object of the Windows Script Host object model (COM, wshom.ocx).
namespace IWshRuntimeLibrary
{
    /// <summary>
    /// The script host's shell object.
    /// </summary>
    public interface IWshShell
    {
        /// <summary>
        /// A shortcut object for the .lnk file at <paramref name="pathLink"/>, read from the file
        /// when it exists; Save writes it there.
        /// </summary>
        object CreateShortcut(string pathLink);
    }

    public class WshShell : IWshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }

    public class WshShellClass : WshShell
    {
    }
}
