namespace ZalreRia.SharedComponents.Shortcuts.Utilities.File
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    internal static class NativeMethods
    {
        /// <summary>
        /// Installation states of a Windows Installer component.
        /// </summary>
        public enum InstallState
        {
            InvalidArg = -2,
            Unknown = -1,
            Broken = 0,
            Advertised = 1,
            Absent = 2,
            Local = 3,
            Source = 4,
            Default = 5
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr oldValue);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr oldValue);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr ExtractIcon(IntPtr instance, string exeFileName, int iconIndex);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool DestroyIcon(IntPtr icon);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiGetShortcutTarget(string shortcutTarget, StringBuilder productCode, StringBuilder featureId, StringBuilder componentCode);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern InstallState MsiGetComponentPath(string product, string component, StringBuilder path, ref int pathLength);
    }
}
