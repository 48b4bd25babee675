/*
 * Launches the notification app in the active console session and reports whether it succeeded.
 * LauchAppIfInstalled first checks that the user has a registered handler for the protocol in the
 * registry, then launches. StartExperienceAppSilentBackgroundProcessing starts a helper command
 * for that session, waits without a time limit for it to exit, and treats exit code 0 as success.
 * StartProcess picks how to launch depending on whether a user token can be obtained from the
 * session, and hands the raw process handle to the caller, which closes it.
 */
using System.Runtime.InteropServices;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Processes;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.Service.NotificationStarter
{
    /// <summary>
    /// App process handler
    /// </summary>
    public class Launcher : ILauncher
    {
        private const string TobiiPortalProtocol = "tobiieyetracking:";

        /// <summary>
        /// The leading space separates the argument from the protocol when the two are
        /// concatenated.
        /// </summary>
        private const string SilentStartArg = " --autostartsilent";

        private const string GetStartedNotificationProtocol = TobiiPortalProtocol + SilentStartArg;

        private readonly Kernel32Facade _kernel32;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="kernel32">Kernel32Facade</param>
        public Launcher(Kernel32Facade kernel32)
        {
            _kernel32 = kernel32;
        }

        /// <summary>
        /// Lanunch app in background if it is installed
        /// </summary>
        /// <returns>success</returns>
        public bool LauchAppIfInstalled()
        {
            // If the protocol key is absent, nothing is launched and false is returned.
            return IsProtocolExists(TobiiPortalProtocol) ? StartExperienceAppSilentBackgroundProcessing() : false;
        }

        /// <summary>
        /// Lanunch app in background
        /// </summary>
        /// <returns>success</returns>
        public bool StartExperienceAppSilentBackgroundProcessing()
        {
            nint hProcess;
            uint lpExitCode;

            // The process goes to the session attached to the physical console, not to the
            // service's own session.
            uint activeSessionId = _kernel32.WTSGetActiveConsoleSessionId();
            if (StartProcess(activeSessionId, "HeadlessCommand.exe send_notification " + GetStartedNotificationProtocol, out hProcess))
            {
                // uint.MaxValue is the Win32 INFINITE wait, so this blocks until the child exits;
                // a result of 0 means the process handle was signalled.
                uint res = _kernel32.WaitForSingleObject(hProcess, uint.MaxValue);
                if (res == 0)
                {
                    _ = _kernel32.GetExitCodeProcess(hProcess, out lpExitCode);
                    _ = _kernel32.CloseHandle(hProcess);
                    this.LogInfo($"Exit code is {lpExitCode}");
                    if (lpExitCode == 1)
                    {
                        this.LogInfo("Experience App is not installed.");
                    }

                    // Exit code 1 is logged as "not installed", but any nonzero code returns
                    // false.
                    return lpExitCode == 0;
                }

                // On any other wait result, the handle is closed here and the method falls through
                // to log a failure and return false.
                _ = _kernel32.CloseHandle(hProcess);
                this.LogInfo($"Wait for process finished, returns {res}");
            }

            this.LogInfo("Failed to start process, try again.");
            return false;
        }

        private bool StartProcess(uint activeSessionId, string commandLine, out nint hProcess)
        {
            hProcess = System.IntPtr.Zero;
            bool res = false;
            try
            {
                if (!ProcessUserHelper.GetUserFromSession(activeSessionId, out nint userToken, out _, m => this.LogInfo(m)))
                {
                    return false;
                }

                this.LogInfo($"Start process: {commandLine}: Attempting to start server for session {activeSessionId}.");

                var launchProcessArgs = new LaunchProcessArgs()
                {
                    CmdLine = commandLine,
                    UserToken = userToken,
                    HighIntegrity = true,
                    UiAccess = true
                };

                // A zero token means no user token was returned for the session, so the process is
                // launched as the current user instead of as the logged-on user.
                if (userToken == System.IntPtr.Zero)
                {
                    if (ProcessHelper.LaunchProcessAsCurrentUser(launchProcessArgs, out var process, m => this.LogInfo(m)))
                    {
                        hProcess = process.Handle;
                        // Marking the Process's SafeHandle invalid stops it from closing the
                        // handle, so the raw handle copied above stays valid until the caller
                        // closes it with CloseHandle.
                        process.SafeHandle.SetHandleAsInvalid();
                        this.LogInfo($"Start process as current user: {commandLine}: Has been launched with id: {process.Id} for session {activeSessionId}");
                        res = true;
                    }
                }
                else
                {
                    if (ProcessHelper.LaunchProcessAsActiveLoggedOnUser(launchProcessArgs, out var piProcInfo, m => this.LogInfo(m)))
                    {
                        hProcess = piProcInfo.hProcess;
                        // Only the process handle is needed for waiting, so the thread handle is
                        // closed right away.
                        _ = _kernel32.CloseHandle(piProcInfo.hThread);
                        this.LogInfo($"Start process as active logon user: {commandLine}: Has been launched with id: {piProcInfo.dwProcessId} for session {activeSessionId}");
                        res = true;
                    }
                }

                // The token is closed after both launch paths, so it does not depend on whether
                // the launch succeeded.
                if (userToken != System.IntPtr.Zero)
                {
                    _ = _kernel32.CloseHandle(userToken);
                }
            }
            catch (System.Exception e)
            {
                // An exception is only logged; the method then returns res, which is false unless
                // a launch had already succeeded.
                this.LogInfo("Exception caught: ", e);
            }

            return res;
        }

        private bool IsProtocolExists(string protocolName)
        {
            if (string.IsNullOrEmpty(protocolName))
            {
                return false;
            }

            // The user SID is looked up for the active console session because protocol handlers
            // are registered per user under HKEY_USERS.
            uint activeSessionId = _kernel32.WTSGetActiveConsoleSessionId();
            if (!ProcessUserHelper.GetUserSid(out string userSid, activeSessionId, m => this.LogInfo(m)))
            {
                return false;
            }

            // The key looked up is HKEY_USERS\<sid>\SOFTWARE\Classes.
            var registry = new RegistryHelper(Microsoft.Win32.RegistryHive.Users)
            {
                Subkey = $"{userSid}\\{@"SOFTWARE\Classes"}"
            };

            // The colon is stripped because the class key is named without it; for example
            // "tobiieyetracking:" becomes the subkey "tobiieyetracking".
            string value = protocolName.Replace(":", string.Empty);
            return registry.HasSubKey(value) ? true : false;
        }
    }
}
