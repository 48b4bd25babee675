using System.Runtime.InteropServices;

namespace ZalreRia.EyeAssist.Bootstrapper.Services
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Attaches to the console of the given process; -1 means the parent process.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool AttachConsole(int processId);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool FreeConsole();
    }
}
