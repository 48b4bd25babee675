using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace Tobii.EyeX.Common
{
    /// <summary>
    /// Builds <see cref="ProcessInfo"/> from a running process: its start parameters are read from
    /// the process memory, its versions from the executable. What cannot be read stays null.
    /// </summary>
    public class ProcessInfoFactory
    {
        public static readonly bool Is64BitOperatingSystem = Environment.Is64BitOperatingSystem;

        public ProcessInfo CreateProcessInfo(int processId)
        {
            using (var process = Process.GetProcessById(processId))
            {
                return CreateProcessInfo(process);
            }
        }

        public ProcessInfo CreateProcessInfo(Process process)
        {
            var imageType = ProcessImageType.Unknown;
            ProcessParameters parameters = null;
            try
            {
                var processHandle = process.Handle;
                imageType = GetImageType(processHandle);
                parameters = ProcessParameters.Create(processHandle, imageType);
            }
            catch (Exception)
            {
                // Processes of other users or protected ones cannot be opened or read.
            }

            var executable = parameters?.ImagePathName;
            int[] fileVersion = null;
            int[] productVersion = null;
            if (!string.IsNullOrEmpty(executable))
            {
                try
                {
                    var versionInfo = FileVersionInfo.GetVersionInfo(executable);
                    fileVersion = new[] { versionInfo.FileMajorPart, versionInfo.FileMinorPart, versionInfo.FileBuildPart, versionInfo.FilePrivatePart };
                    productVersion = new[] { versionInfo.ProductMajorPart, versionInfo.ProductMinorPart, versionInfo.ProductBuildPart, versionInfo.ProductPrivatePart };
                }
                catch (Exception)
                {
                }
            }

            return new ProcessInfo(process.Id, process.ProcessName, parameters?.CurrentDirectory, fileVersion, productVersion,
                parameters?.CommandLine, executable, imageType);
        }

        public IEnumerable<ProcessInfo> GetRunningProcesses()
        {
            return Process.GetProcesses().Select(CreateProcessInfo).ToList();
        }

        private static ProcessImageType GetImageType(IntPtr processHandle)
        {
            if (!Is64BitOperatingSystem)
            {
                return ProcessImageType.X86;
            }

            bool isWow64;
            if (!IsWow64Process(processHandle, out isWow64))
            {
                return ProcessImageType.Unknown;
            }

            return isWow64 ? ProcessImageType.X86 : ProcessImageType.X64;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool IsWow64Process(IntPtr processHandle, out bool wow64Process);
    }
}
