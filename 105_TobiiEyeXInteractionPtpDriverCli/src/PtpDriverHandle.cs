/*
 * Owns the device handle for the driver: Open opens the device path for overlapped I/O and binds
 * the handle to the thread pool, which is what lets the commands' overlapped callbacks run. Open
 * may be called only once per instance, and DriverHandle is null until it has been. Dispose closes
 * the handle if one was opened.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Tobii.EyeX.Interaction.PtpDriverClient.Exceptions;

namespace Tobii.EyeX.Interaction.PtpDriverClient
{
    public class PtpDriverHandle : IDisposable
    {
        private SafeFileHandle _driverHandle;

        public PtpDriverHandle(string deviceName)
        {
            this.DeviceName = deviceName;
        }

        /// <summary>
        /// Null before Open, so commands built from it have to be created after Open.
        /// </summary>
        public SafeHandle DriverHandle { get { return _driverHandle; }}

        public string DeviceName { get; }

        public void Dispose()
        {
            _driverHandle?.Dispose();
        }

        public void Open()
        {
            if (_driverHandle != null)
            {
                // A second Open throws rather than replacing the handle already open.
                throw new PtpDriverHandleException("Handle already open");
            }

            _driverHandle = OpenCommunicationFile(DeviceName);
            // Binding routes completions of overlapped requests on this handle to the thread
            // pool's I/O completion port, where the IOCompletionCallback packed with each request
            // runs.
            ThreadPool.BindHandle(_driverHandle);
        }

        private enum ECreationDisposition : uint
        {
            New = 1,
            CreateAlways = 2,
            OpenExisting = 3,
            OpenAlways = 4,
            TruncateExisting = 5
        }

        [Flags]
        private enum EFileAttributes : uint
        {
            Overlapped = 0x40000000
        }

        [Flags]
        private enum EFileAccess : uint
        {
            /// <summary>
            /// No read or write access is requested; the control codes are built with
            /// FileAnyAccess.
            /// </summary>
            Default = 0,
        }

        [Flags]
        private enum EFileShare : uint
        {
            None = 0x00000000,
            Read = 0x00000001,
            Write = 0x00000002,
            Delete = 0x00000004
        }

        private static class Native
        {
            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            public static extern SafeFileHandle CreateFile(
                string lpFileName, EFileAccess dwDesiredAccess, EFileShare dwShareMode,
                IntPtr lpSecurityAttributes, ECreationDisposition dwCreationDisposition,
                EFileAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);
        }

        private static SafeFileHandle OpenCommunicationFile(string deviceName)
        {
            // Opens only an existing device, shared for read and write, with the overlapped flag
            // so asynchronous requests can be issued on it.
            var driverHandle = Native.CreateFile(deviceName, EFileAccess.Default, EFileShare.Read | EFileShare.Write, IntPtr.Zero,
                    ECreationDisposition.OpenExisting, EFileAttributes.Overlapped, IntPtr.Zero);

            if (driverHandle.IsInvalid)
            {
                // The last error is read right after CreateFile, before other calls can overwrite
                // it.
                var win32Exception = new Win32Exception(Marshal.GetLastWin32Error());
                throw new PtpDriverHandleException("Unable to open driver communication file: '" + deviceName + "'", win32Exception);
            }

            return driverHandle;
        }
    }
}
