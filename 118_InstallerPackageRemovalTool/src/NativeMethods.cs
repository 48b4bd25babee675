using System;
using System.Runtime.InteropServices;

namespace InstallerPackageRemovalTool
{
    internal static class NativeMethods
    {
        [DllImport("wtsapi32.dll", SetLastError = true)]
        internal static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);
    }
}
