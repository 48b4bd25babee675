using System;
using System.Runtime.InteropServices;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Common.Win32;

public static class SessionHelper
{
    private static readonly Kernel32Facade Kernel32 = new Kernel32();

    [DllImport("Wtsapi32.dll")]
    public static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, WtsInfoClass wtsInfoClass, out IntPtr ppBuffer, out int pBytesReturned);

    [DllImport("Wtsapi32.dll")]
    private static extern void WTSFreeMemory(IntPtr pointer);
    
    public static string GetSidForOwnerOfCurrentSession()
    {
        return GetSidForOwnerOf((int)Kernel32.WTSGetActiveConsoleSessionId());
    }

    public static string GetSidForOwnerOf(int sessionId)
    {
        // NTAccount.Translate throws when the name cannot be mapped to a SID.
        return new System.Security.Principal.NTAccount(GetUsernameBySessionId(sessionId)).Translate(typeof(System.Security.Principal.SecurityIdentifier)).ToString();
    }

    public static string GetUsernameBySessionId(int sessionId)
    {
        string? username = "SYSTEM";
        if (WTSQuerySessionInformation(IntPtr.Zero, sessionId, WtsInfoClass.WTSUserName, out var userPointer, out var bytes))
        {
            // The byte count includes the null terminator, so a count of 1 means an empty user
            // name and the SYSTEM default is kept.
            var hasUser = bytes > 1;
            if (hasUser)
            {
                username = Marshal.PtrToStringAnsi(userPointer);
            }
            WTSFreeMemory(userPointer);

            // If the domain query fails, the bare user name is returned. Otherwise user name U in
            // domain D becomes D\U.
            if (hasUser && WTSQuerySessionInformation(IntPtr.Zero, sessionId, WtsInfoClass.WTSDomainName, out var domainPointer, out bytes))
            {
                if (bytes > 1)
                {
                    username = Marshal.PtrToStringAnsi(domainPointer) + "\\" + username;
                }
                WTSFreeMemory(domainPointer);
            }
        }

        return username;
    }
}
