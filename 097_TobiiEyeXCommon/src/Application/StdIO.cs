using System;
using System.Runtime.InteropServices;

namespace Tobii.EyeX.Common.Application
{
    /// <summary>
    /// The C runtime's standard streams, for reopening them on a new console.
    /// </summary>
    internal static class StdIO
    {
        /// <summary>
        /// stdout: the second FILE entry of the runtime's stream table.
        /// </summary>
        public static IntPtr StdOut => IntPtr.Add(__iob_func(), IntPtr.Size == 8 ? 48 : 32);

        public static IntPtr freopen(string filename, string mode, IntPtr stream) => ConsoleHelper.freopen(filename, mode, stream);

        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr __iob_func();
    }
}
