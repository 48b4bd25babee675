using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Tobii.Tech.NETCommon.Processes
{
    /// <summary>
    /// Starts processes for the service: in the session user's name from a user token (Win32), or
    /// as the current user.
    /// </summary>
    public static class ProcessHelper
    {
        private const uint MaximumAllowed = 0x02000000;
        private const int SecurityImpersonation = 2;
        private const int TokenPrimary = 1;
        private const int TokenLinkedToken = 19;
        private const int TokenUIAccess = 26;
        private const uint CreateUnicodeEnvironment = 0x00000400;

        /// <summary>
        /// The physical console's session; where there is no WTS (not Windows), this process's session.
        /// </summary>
        public static uint GetActiveSessionId()
        {
            try
            {
                return NativeMethods.WTSGetActiveConsoleSessionId();
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return (uint)Process.GetCurrentProcess().SessionId;
            }
        }

        /// <summary>
        /// The token of the session's user, or zero when it cannot be had (not a service, or no WTS).
        /// The caller closes it.
        /// </summary>
        public static IntPtr QueryUserToken(uint sessionId)
        {
            try
            {
                return NativeMethods.WTSQueryUserToken(sessionId, out var token) ? token : IntPtr.Zero;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return IntPtr.Zero;
            }
        }

        public static bool LaunchProcessAsCurrentUser(LaunchProcessArgs args, out Process process, Action<string> log)
        {
            SplitCommandLine(args.CmdLine, out var fileName, out var arguments);
            try
            {
                process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false });
                return process != null;
            }
            catch (Exception e)
            {
                log?.Invoke($"Failed to start \"{args.CmdLine}\" ({e.Message})");
                process = null;
                return false;
            }
        }

        /// <summary>
        /// CreateProcessAsUser on the interactive desktop with a primary copy of args.UserToken:
        /// HighIntegrity takes the token's elevated (linked) half, UiAccess sets TokenUIAccess.
        /// </summary>
        public static bool LaunchProcessAsActiveLoggedOnUser(LaunchProcessArgs args, out PROCESS_INFORMATION procInfo, Action<string> log)
        {
            procInfo = default;
            var token = args.UserToken;
            var linkedToken = IntPtr.Zero;
            var primaryToken = IntPtr.Zero;
            var environment = IntPtr.Zero;
            try
            {
                if (args.HighIntegrity && NativeMethods.GetTokenInformation(token, TokenLinkedToken, out linkedToken, IntPtr.Size, out _))
                {
                    token = linkedToken;
                }

                if (!NativeMethods.DuplicateTokenEx(token, MaximumAllowed, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out primaryToken))
                {
                    log?.Invoke($"DuplicateTokenEx failed ({Marshal.GetLastWin32Error()})");
                    return false;
                }

                var uiAccess = 1;
                if (args.UiAccess && !NativeMethods.SetTokenInformation(primaryToken, TokenUIAccess, ref uiAccess, sizeof(int)))
                {
                    log?.Invoke($"Setting UiAccess failed ({Marshal.GetLastWin32Error()})");
                }

                if (!NativeMethods.CreateEnvironmentBlock(out environment, primaryToken, false))
                {
                    log?.Invoke($"CreateEnvironmentBlock failed ({Marshal.GetLastWin32Error()})");
                }

                var startupInfo = new STARTUPINFO { cb = Marshal.SizeOf(typeof(STARTUPINFO)), lpDesktop = @"winsta0\default" };
                if (!NativeMethods.CreateProcessAsUser(primaryToken, null, args.CmdLine, IntPtr.Zero, IntPtr.Zero, false,
                        CreateUnicodeEnvironment, environment, null, ref startupInfo, out procInfo))
                {
                    log?.Invoke($"CreateProcessAsUser \"{args.CmdLine}\" failed ({Marshal.GetLastWin32Error()})");
                    return false;
                }
                return true;
            }
            finally
            {
                if (environment != IntPtr.Zero) NativeMethods.DestroyEnvironmentBlock(environment);
                if (primaryToken != IntPtr.Zero) NativeMethods.CloseHandle(primaryToken);
                if (linkedToken != IntPtr.Zero) NativeMethods.CloseHandle(linkedToken);
            }
        }

        /// <summary>
        /// Splits a command line as CreateProcess reads it: a quoted program, else the first prefix
        /// ending at a space that names an existing file, else the text up to the first space.
        /// </summary>
        private static void SplitCommandLine(string cmdLine, out string fileName, out string arguments)
        {
            cmdLine = cmdLine.Trim();
            var end = cmdLine.StartsWith("\"") ? cmdLine.IndexOf('"', 1) : -1;
            if (end > 0)
            {
                fileName = cmdLine.Substring(1, end - 1);
                arguments = cmdLine.Substring(end + 1).Trim();
                return;
            }

            for (var space = cmdLine.IndexOf(' '); space > 0; space = cmdLine.IndexOf(' ', space + 1))
            {
                if (File.Exists(cmdLine.Substring(0, space)))
                {
                    end = space;
                    break;
                }
            }
            if (end < 0)
            {
                end = File.Exists(cmdLine) || cmdLine.IndexOf(' ') < 0 ? cmdLine.Length : cmdLine.IndexOf(' ');
            }
            fileName = cmdLine.Substring(0, end);
            arguments = cmdLine.Substring(end).Trim();
        }
    }
}
