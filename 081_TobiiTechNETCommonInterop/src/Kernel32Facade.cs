namespace Tobii.Tech.NETCommon.Interop
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A facade class wrapping the Kernel32 dll
    /// </summary>
    public abstract class Kernel32Facade : WinApi
    {
        /// <summary>
        /// Returned by WTSGetActiveConsoleSessionId when no session is attached to the console.
        /// </summary>
        public const uint InvalidSessionId = 0xFFFFFFFF;

        /// <summary>
        /// SetThreadExecutionState flags; both naming styles are used by the callers.
        /// </summary>
        [Flags]
        public enum ThreadExecutionState : uint
        {
            EsSystemRequired = 0x00000001,
            EsDisplayRequired = 0x00000002,
            EsContinuous = 0x80000000,
            SystemRequired = EsSystemRequired,
            DisplayRequired = EsDisplayRequired
        }

        /// <summary>
        /// The fields of OsVersionInfoEx that VerifyVersionInfo compares.
        /// </summary>
        [Flags]
        public enum VersionTypeFlags : uint
        {
            VER_MINORVERSION = 0x0000001,
            VER_MAJORVERSION = 0x0000002,
            VER_BUILDNUMBER = 0x0000004,
            VER_PLATFORMID = 0x0000008,
            VER_SERVICEPACKMINOR = 0x0000010,
            VER_SERVICEPACKMAJOR = 0x0000020,
            MinorVersion = VER_MINORVERSION,
            MajorVersion = VER_MAJORVERSION,
            ServicePackMajor = VER_SERVICEPACKMAJOR
        }

        /// <summary>
        /// How VerifyVersionInfo compares a field.
        /// </summary>
        public enum VersionConditionalFlags : byte
        {
            VER_EQUAL = 1,
            VER_GREATER = 2,
            VER_GREATER_EQUAL = 3,
            VER_LESS = 4,
            VER_LESS_EQUAL = 5,
            GreaterOrEqual = VER_GREATER_EQUAL
        }

        /// <summary>
        /// Process access rights for OpenProcess.
        /// </summary>
        [Flags]
        public enum ProcessSecurityRightsFlags : uint
        {
            PROCESS_QUERY_INFORMATION = 0x0400,
            PROCESS_QUERY_LIMITED_INFORMATION = 0x1000
        }

        public abstract bool AllocConsole();

        public abstract bool FreeConsole();

        public abstract bool CloseHandle(IntPtr handle);

        /// <returns>A pseudo handle to the current process</returns>
        public abstract IntPtr GetCurrentProcess();

        public abstract uint GetCurrentThreadId();

        public abstract bool GetExitCodeProcess(IntPtr process, out uint exitCode);

        public abstract bool GetNamedPipeClientProcessId(IntPtr pipe, out int clientProcessId);

        public abstract IntPtr OpenProcess(ProcessSecurityRightsFlags desiredAccess, bool inheritHandle, int processId);

        /// <returns>The previous execution state, zero on failure</returns>
        public abstract ThreadExecutionState SetThreadExecutionState(ThreadExecutionState flags);

        /// <summary>
        /// Adds one field comparison to a condition mask for VerifyVersionInfo; start from 0.
        /// </summary>
        public abstract ulong VerSetConditionMask(ulong conditionMask, VersionTypeFlags typeMask, VersionConditionalFlags condition);

        /// <summary>
        /// Compares the running OS version with the fields of versionInfo named by typeMask.
        /// </summary>
        public abstract bool VerifyVersionInfo(ref OsVersionInfoEx versionInfo, VersionTypeFlags typeMask, ulong conditionMask);

        /// <returns>WAIT_OBJECT_0 (zero) when the object was signalled</returns>
        public abstract uint WaitForSingleObject(IntPtr handle, uint milliseconds);

        /// <returns>The console session id, or InvalidSessionId</returns>
        public abstract uint WTSGetActiveConsoleSessionId();
    }

    /// <summary>
    /// A implementation for the Kernel32 dll
    /// </summary>
    public sealed class Kernel32 : Kernel32Facade
    {
        private const string Dll = "kernel32.dll";

        [DllImport(Dll, EntryPoint = "AllocConsole", SetLastError = true)]
        private static extern bool DoAllocConsole();

        [DllImport(Dll, EntryPoint = "FreeConsole", SetLastError = true)]
        private static extern bool DoFreeConsole();

        [DllImport(Dll, EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool DoCloseHandle(IntPtr handle);

        [DllImport(Dll, EntryPoint = "GetCurrentProcess")]
        private static extern IntPtr DoGetCurrentProcess();

        [DllImport(Dll, EntryPoint = "GetCurrentThreadId")]
        private static extern uint DoGetCurrentThreadId();

        [DllImport(Dll, EntryPoint = "GetExitCodeProcess", SetLastError = true)]
        private static extern bool DoGetExitCodeProcess(IntPtr process, out uint exitCode);

        [DllImport(Dll, EntryPoint = "GetNamedPipeClientProcessId", SetLastError = true)]
        private static extern bool DoGetNamedPipeClientProcessId(IntPtr pipe, out int clientProcessId);

        [DllImport(Dll, EntryPoint = "OpenProcess", SetLastError = true)]
        private static extern IntPtr DoOpenProcess(ProcessSecurityRightsFlags desiredAccess, bool inheritHandle, int processId);

        [DllImport(Dll, EntryPoint = "SetThreadExecutionState", SetLastError = true)]
        private static extern ThreadExecutionState DoSetThreadExecutionState(ThreadExecutionState flags);

        [DllImport(Dll, EntryPoint = "VerSetConditionMask")]
        private static extern ulong DoVerSetConditionMask(ulong conditionMask, VersionTypeFlags typeMask, VersionConditionalFlags condition);

        [DllImport(Dll, EntryPoint = "VerifyVersionInfoW", SetLastError = true)]
        private static extern bool DoVerifyVersionInfo(ref OsVersionInfoEx versionInfo, VersionTypeFlags typeMask, ulong conditionMask);

        [DllImport(Dll, EntryPoint = "WaitForSingleObject", SetLastError = true)]
        private static extern uint DoWaitForSingleObject(IntPtr handle, uint milliseconds);

        [DllImport(Dll, EntryPoint = "WTSGetActiveConsoleSessionId")]
        private static extern uint DoWTSGetActiveConsoleSessionId();

        public override bool AllocConsole() => DoAllocConsole();

        public override bool FreeConsole() => DoFreeConsole();

        public override bool CloseHandle(IntPtr handle) => DoCloseHandle(handle);

        public override IntPtr GetCurrentProcess() => DoGetCurrentProcess();

        public override uint GetCurrentThreadId() => DoGetCurrentThreadId();

        public override bool GetExitCodeProcess(IntPtr process, out uint exitCode) => DoGetExitCodeProcess(process, out exitCode);

        public override bool GetNamedPipeClientProcessId(IntPtr pipe, out int clientProcessId) => DoGetNamedPipeClientProcessId(pipe, out clientProcessId);

        public override IntPtr OpenProcess(ProcessSecurityRightsFlags desiredAccess, bool inheritHandle, int processId) => DoOpenProcess(desiredAccess, inheritHandle, processId);

        public override ThreadExecutionState SetThreadExecutionState(ThreadExecutionState flags) => DoSetThreadExecutionState(flags);

        public override ulong VerSetConditionMask(ulong conditionMask, VersionTypeFlags typeMask, VersionConditionalFlags condition) =>
            DoVerSetConditionMask(conditionMask, typeMask, condition);

        public override bool VerifyVersionInfo(ref OsVersionInfoEx versionInfo, VersionTypeFlags typeMask, ulong conditionMask)
        {
            // The native call rejects the struct unless its size is filled in; callers only set
            // the fields they compare.
            versionInfo.OsVersionInfoSize = Marshal.SizeOf(typeof(OsVersionInfoEx));
            return DoVerifyVersionInfo(ref versionInfo, typeMask, conditionMask);
        }

        public override uint WaitForSingleObject(IntPtr handle, uint milliseconds) => DoWaitForSingleObject(handle, milliseconds);

        public override uint WTSGetActiveConsoleSessionId() => DoWTSGetActiveConsoleSessionId();
    }
}
