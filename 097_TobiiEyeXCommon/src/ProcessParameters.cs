/*
 * Reads the working directory, command line and image path of another process out of that
 * process's own memory. Create picks one of three paths from the target's image type and whether
 * this process runs under WOW64. Each path finds the target's PEB with an ntdll query, reads the
 * process-parameters pointer at an offset that depends on bitness, reads the parameters structure
 * through ProcessReader, and then reads each counted UTF-16 string it points to. If the PEB
 * address can't be found, the result is null; a failed memory read surfaces as the Win32Exception
 * that ProcessReader throws. The handle goes straight to the native calls, so it needs the access
 * those calls require.
 */
using System;
using System.Runtime.InteropServices;

namespace Tobii.EyeX.Common
{
    internal class ProcessParameters
    {
        /// <summary>
        /// True when a 32-bit process runs on a 64-bit OS. Such a host can't hold a 64-bit target's
        /// addresses in an IntPtr, so Create routes X64 targets through the Wow64 calls, which take
        /// ulong addresses. The value is computed once, when the type is initialized.
        /// </summary>
        private static readonly bool GxIsRunningInWow64 = ProcessInfoFactory.Is64BitOperatingSystem && !Environment.Is64BitProcess;

        public string CurrentDirectory { get; set; }
        public string ImagePathName { get; set; }
        public string CommandLine { get; set; }
        public ProcessImageType ProcessImageType { get; set; }

        /// <summary>
        /// Returns null for an Unknown image type or when no PEB address is found; exceptions from
        /// ProcessReader pass through. imageType must match the target's real bitness, because it
        /// selects the structure layout and every offset used.
        /// </summary>
        public static ProcessParameters Create(IntPtr processHandle, ProcessImageType imageType)
        {
            // Unknown gives no layout to read by, so no handle query or read is attempted.
            if (imageType == ProcessImageType.Unknown)
                return null;

            var memoryReader = new ProcessReader(processHandle);

            // A 32-bit host reading a 64-bit target: each address stays a ulong from the PEB
            // onward, and every read uses a Wow64 method of ProcessReader.
            if (GxIsRunningInWow64 && imageType == ProcessImageType.X64)
            {
                ulong procressParameterAddress;
                ulong pebAddress = GetPebWow64(processHandle);
                if (pebAddress == 0)
                    return null;
                
                // In a 64-bit PEB the process-parameters pointer sits at 0x20, because the slots
                // before it are 8 bytes wide; the 32-bit branch below uses 0x10 instead.
                procressParameterAddress = memoryReader.ReadPtrWow64(pebAddress + 0x20);

                // The Buffer fields in the returned structure are 64-bit addresses in the target,
                // so they are passed on to ReadStringWow64 without narrowing.
                var parameters = memoryReader.ReadProcessParameterWow64(procressParameterAddress);
                var currentDirectory = memoryReader.ReadStringWow64(parameters.CurrentDirectory.DosPath);
                var commandLine = memoryReader.ReadStringWow64(parameters.CommandLine);
                var imagePathName = memoryReader.ReadStringWow64(parameters.ImagePathName);

                return new ProcessParameters
                {
                    CurrentDirectory = currentDirectory,
                    CommandLine = commandLine,
                    ImagePathName = imagePathName,
                    ProcessImageType = ProcessImageType.X64
                };
            }
            else
            {
                // Also reached by a 64-bit host reading a 32-bit target; that target's own 32-bit
                // PEB comes from the Wow64 query, since the basic query gives its 64-bit one.
                IntPtr procressParameterAddress;
                // A 32-bit host with an X86 target gets the target's 32-bit PEB from GetPeb
                // itself, so the Wow64 query is used only when the host is 64-bit.
                IntPtr pebAddress = imageType == ProcessImageType.X86 && Environment.Is64BitProcess ? GetPebWow32(processHandle) : GetPeb(processHandle);
                if (pebAddress == IntPtr.Zero)
                    return null;

                if (imageType == ProcessImageType.X64)
                {
                    // IntPtr is 8 bytes in a 64-bit host, so ReadPtr reads the whole 64-bit
                    // pointer at offset 0x20.
                    procressParameterAddress = memoryReader.ReadPtr(pebAddress + 0x20);

                    // UserProcessParameters64 holds its string addresses as IntPtr, which matches
                    // the target's 8-byte pointers when the host is 64-bit.
                    var parameters = memoryReader.ReadStruct<ProcessReader.UserProcessParameters64>(procressParameterAddress);
                    var currentDirectory = memoryReader.ReadString(parameters.CurrentDirectory.DosPath);
                    var commandLine = memoryReader.ReadString(parameters.CommandLine);
                    var imagePathName = memoryReader.ReadString(parameters.ImagePathName);

                    return new ProcessParameters
                    {
                        CurrentDirectory = currentDirectory,
                        CommandLine = commandLine,
                        ImagePathName = imagePathName,
                        ProcessImageType = ProcessImageType.X64
                    };
                }
                else
                {
                    // In a 32-bit PEB the process-parameters pointer is at 0x10, because the
                    // preceding pointers are 4 bytes wide; it is read as 4 bytes in any host.
                    procressParameterAddress = new IntPtr(memoryReader.ReadStruct<uint>(pebAddress + 0x10));

                    // UserProcessParameters32 stores addresses as uint. The ReadString overload
                    // for UnicodeStringBuffer32 widens each one into an IntPtr, which works in
                    // either host because a 32-bit address always fits.
                    var parameters = memoryReader.ReadStruct<ProcessReader.UserProcessParameters32>(procressParameterAddress);
                    var currentDirectory = memoryReader.ReadString(parameters.CurrentDirectory.DosPath);
                    var commandLine = memoryReader.ReadString(parameters.CommandLine);
                    var imagePathName = memoryReader.ReadString(parameters.ImagePathName);

                    return new ProcessParameters
                    {
                        CurrentDirectory = currentDirectory,
                        CommandLine = commandLine,
                        ImagePathName = imagePathName,
                        ProcessImageType = ProcessImageType.X86
                    };
                }
            }
        }

        /// <summary>
        /// Asks for the process's basic information, whose PebBaseAddress is in the caller's own
        /// pointer width. Any status other than zero leaves the result at IntPtr.Zero, and Create
        /// treats that as "no PEB".
        /// </summary>
        private static IntPtr GetPeb(IntPtr processHandle)
        {
            IntPtr pebAddress = IntPtr.Zero;
            var pbi = new Interop.ProcessBasicInformation();
            // The length passed must match what the information class expects; a mismatch makes
            // the call return a non-zero status, and the method then yields IntPtr.Zero.
            int pbiSize = Marshal.SizeOf(typeof(Interop.ProcessBasicInformation));

            // The returned-length output is not needed, because success is judged by status alone.
            int status = Interop.NtQueryInformationProcess(processHandle, Interop.ProcessInfoClass.ProcessBasicInformation, ref pbi, pbiSize, out var dummy);

            if (status == 0)
            {
                pebAddress = pbi.PebBaseAddress;
            }

            return pebAddress;
        }

        /// <summary>
        /// Used only from a 64-bit host for a 32-bit target. Returns IntPtr.Zero on failure,
        /// mirroring GetPeb.
        /// </summary>
        private static IntPtr GetPebWow32(IntPtr processHandle)
        {
            // ProcessWow64Information yields a pointer-sized value: the 32-bit PEB address of a
            // WOW64 target, or zero for a native one. So a target that is not really 32-bit also
            // ends as IntPtr.Zero, and Create returns null.
            int status = Interop.NtQueryInformationProcess(processHandle, Interop.ProcessInfoClass.ProcessWow64Information, out IntPtr pebAddress, IntPtr.Size, out var dummy);
            return status == 0 ? pebAddress : IntPtr.Zero;
        }

        /// <summary>
        /// Counterpart of GetPeb for a 32-bit host under WOW64. The 64-bit form of the basic
        /// information carries the target's PEB as a ulong, which wouldn't fit a 32-bit IntPtr. Any
        /// status other than zero gives 0.
        /// </summary>
        private static ulong GetPebWow64(IntPtr processHandle)
        {
            ulong pebAddress = 0;
            var pbi = new Interop.ProcessBasicInformation64();
            int pbiSize = Marshal.SizeOf(typeof(Interop.ProcessBasicInformation64));

            int status = Interop.NtWow64QueryInformationProcess64(processHandle, Interop.ProcessInfoClass.ProcessBasicInformation, ref pbi, pbiSize, out var dummy);

            if (status == 0)
            {
                pebAddress = pbi.PebBaseAddress;
            }

            return pebAddress;
        }

        /// <summary>
        /// ntdll declarations. Each returns an NTSTATUS in which zero means success, and that is
        /// the only value the callers test for.
        /// </summary>
        private static class Interop
        {
            [DllImport("NTDLL.DLL", SetLastError = true)]
            internal static extern int NtQueryInformationProcess(IntPtr processHandle,
                ProcessInfoClass pic, ref ProcessBasicInformation pbi, int cb, out int pSize);

            /// <summary>
            /// Overload for information classes whose output is a single pointer-sized value, such
            /// as ProcessWow64Information.
            /// </summary>
            [DllImport("NTDLL.DLL", SetLastError = true)]
            internal static extern int NtQueryInformationProcess(IntPtr processHandle,
                ProcessInfoClass pic, out IntPtr peb32, int cb, out int pSize);

            [DllImport("NTDLL.DLL", SetLastError = true)]
            internal static extern int NtWow64QueryInformationProcess64(IntPtr processHandle,
                ProcessInfoClass pic, ref ProcessBasicInformation64 pbi, int cb, out int pSize);

            /// <summary>
            /// Values are positional and start at zero. ProcessBasicInformation and
            /// ProcessWow64Information are passed here, so inserting or reordering entries would
            /// change the class requested.
            /// </summary>
            internal enum ProcessInfoClass
            {
                ProcessBasicInformation,
                ProcessQuotaLimits,
                ProcessIoCounters,
                ProcessVmCounters,
                ProcessTimes,
                ProcessBasePriority,
                ProcessRaisePriority,
                ProcessDebugPort,
                ProcessExceptionPort,
                ProcessAccessToken,
                ProcessLdtInformation,
                ProcessLdtSize,
                ProcessDefaultHardErrorMode,
                ProcessIoPortHandlers,
                ProcessPooledUsageAndLimits,
                ProcessWorkingSetWatch,
                ProcessUserModeIOPL,
                ProcessEnableAlignmentFaultFixup,
                ProcessPriorityClass,
                ProcessWx86Information,
                ProcessHandleCount,
                ProcessAffinityMask,
                ProcessPriorityBoost,
                ProcessDeviceMap,
                ProcessSessionInformation,
                ProcessForegroundInformation,
                ProcessWow64Information,
                ProcessImageFileName,
                ProcessLUIDDeviceMapsEnabled,
                ProcessBreakOnTermination,
                ProcessDebugObjectHandle,
                ProcessDebugFlags,
                ProcessHandleTracing,
                ProcessIoPriority,
                ProcessExecuteFlags,
                ProcessResourceManagement,
                ProcessCookie,
                ProcessImageInformation,
                ProcessCycleTime,
                ProcessPagePriority,
                ProcessInstrumentationCallback,
                ProcessThreadStackAllocation,
                ProcessWorkingSetWatchEx,
                ProcessImageFileNameWin32,
                ProcessImageFileMapping,
                ProcessAffinityUpdateMode,
                ProcessMemoryAllocationMode,
                ProcessGroupInformation,
                ProcessTokenVirtualizationEnabled,
                ProcessConsoleHostProcess,
                ProcessWindowInformation,
                ProcessHandleInformation,
                ProcessMitigationPolicy,
                ProcessDynamicFunctionTableInformation,
                ProcessHandleCheckingMode,
                ProcessKeepAliveCount,
                ProcessRevokeFileHandles,
                MaxProcessInfoClass 
            }

            /// <summary>
            /// Host-width form of the native basic-information record; only PebBaseAddress is read.
            /// Field order and types fix the marshaled size and the offsets, which must match what
            /// the query writes.
            /// </summary>
            internal struct ProcessBasicInformation
            {
                public readonly uint ExitStatus;
                public readonly IntPtr PebBaseAddress;
                public readonly IntPtr AffinityMask;
                public readonly int BasePriority;
                public readonly IntPtr UniqueProcessId;
                public readonly IntPtr InheritedFromUniqueProcessId;
            }

            /// <summary>
            /// Fixed 64-bit form used from a 32-bit host. The ulong fields keep 64-bit addresses
            /// whole whatever the host's pointer width.
            /// </summary>
            internal struct ProcessBasicInformation64
            {
                public readonly uint ExitStatus;
                public readonly ulong PebBaseAddress;
                public readonly ulong AffinityMask;
                public readonly uint BasePriority;
                public readonly ulong UniqueProcessId;
                public readonly ulong InheritedFromUniqueProcessId;
            }
        }
    }
}
