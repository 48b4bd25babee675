/*
 * Process helpers keyed by name or id: test whether processes with a name run, kill all processes
 * whose name matches an executable path, and resolve a process id to its executable's full path
 * through Win32 calls. Names are matched as Process.GetProcessesByName does, without folder or
 * extension.
 */
using Briteza.Common.PInvokes;
using Briteza.Common.PInvokes.Kernel32Types;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Briteza.Phoenix.Updater.Utilities.Extensions
{
    public static class ProcessExtensions
    {
        public static bool IsProcessRunning(this string processName)
        {
            return Process.GetProcessesByName(processName).Length != 0;
        }

        public static bool IsProcessRunning(this string processName, out IEnumerable<int> processIds)
        {
            var processes = Process.GetProcessesByName(processName);
            // Deferred query over the array already captured, so the ids are those of processes
            // found now, not at enumeration.
            processIds = from process in processes
                         select process.Id;
            return processes.Length != 0;
        }

        public static void ShutdownProcess(this string processPath)
        {
            try
            {
                // Strips folder and extension, so C:\App\Tool.exe kills every running Tool
                // process, whatever folder it started from.
                foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processPath)))
                {
                    process.Kill();
                }
            }
            catch (Exception exception)
            {
                Trace.TraceError($"Exception during shutting down the process [{processPath}]. Exception=[{exception.Message}]\n{exception}");
                // Rethrown after logging; processes after the failing one are not killed.
                throw;
            }
        }

        public static string GetExecutableFilePath(this int processId)
        {
            var processHandle = IntPtr.Zero;
            try
            {
                // Limited-query rights suffice for reading the image name.
                processHandle = NativeMethods.OpenProcess(ProcessAccessFlags.QueryLimitedInformation, false, processId);
                const int bufferMaxSize = 500;
                var path = new StringBuilder(bufferMaxSize);
                var actualBufferSize = (uint)bufferMaxSize;
                // The size is passed in characters and updated by the call; a path longer than 500
                // characters makes the call fail and gives null.
                return NativeMethods.QueryFullProcessImageName(processHandle, 0, path, ref actualBufferSize) ? path.ToString() : null;
            }
            catch (Exception exception)
            {
                Trace.TraceWarning($"Failed to get executable file path for process with id: {processId}!\n{exception}");
            }
            finally
            {
                try
                {
                    if (processHandle != IntPtr.Zero)
                        NativeMethods.CloseHandle(processHandle);
                }
                catch (Exception)
                {
                    // Nothing we can really do.
                }
            }

            return null;
        }
    }
}
