using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Tobii.Cx.Popup.Common.Win32
{
    public static class Kernel32
    {
        [DllImport("kernel32.dll")]
        public static extern int GetUserDefaultLCID();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FlushFileBuffers(SafeFileHandle handle);

        /// <summary>
        /// Writes the file's buffered data through to the disk, throwing when that fails.
        /// </summary>
        public static void FlushFileBuffersWrapper(SafeFileHandle handle)
        {
            if (!FlushFileBuffers(handle))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
    }
}
