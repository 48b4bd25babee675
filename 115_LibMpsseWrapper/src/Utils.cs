/*
 * Reports the process architecture used to choose a native DLL, and throws on non-Windows hosts.
 */
using System;
using System.Runtime.InteropServices;

namespace LibMpsseWrapper;

static class Utils
{
    public static Architecture NativeArchitecture
    {
        get
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException();
            }
            // Uses the process architecture, not the OS architecture, because a 32-bit process on
            // 64-bit Windows can load only the x86 DLL.
            return RuntimeInformation.ProcessArchitecture;
        }
    }

}
