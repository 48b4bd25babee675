/*
 * Platform invoke declarations for the Windows high-resolution performance counter and its
 * ticks-per-second frequency.
 */
using System;
using System.Runtime.InteropServices;

namespace Tobii.Statistics.Client.Utils.Timer.Win32HPT
{
    internal static class Kernel32Clock
    {
        private const string DllImportPath = @"kernel32.dll";

        /// <summary>
        /// Both return nonzero on success. SetLastError lets callers read the failure code through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport(DllImportPath, SetLastError = true)]
        public static extern Int32 QueryPerformanceCounter(out Int64 count);

        [DllImport(DllImportPath, SetLastError = true)]
        public static extern Int32 QueryPerformanceFrequency(out Int64 frequency);
    }
}
