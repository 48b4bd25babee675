/*
 * Reads raw bytes, pointers, counted UTF-16 strings and fixed structures from another process's
 * address space through one process handle. The native-width methods take IntPtr addresses and
 * call NtReadVirtualMemory. The Wow64 methods take ulong addresses and call
 * NtWow64ReadVirtualMemory64, so a 32-bit host can reach a 64-bit target. Each read throws a
 * Win32Exception built from a non-zero status, and unmanaged buffers are freed in finally blocks.
 * The nested structures give the target's process-parameter and string layouts in 32-bit,
 * host-width and fixed 64-bit forms; ProcessParameters picks whichever fits.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Tobii.EyeX.Common
{
    internal class ProcessReader
    {
        /// <summary>
        /// Never closed by this class: the caller keeps ownership and must keep the handle open for
        /// as long as reads are made.
        /// </summary>
        private readonly IntPtr _processHandle;

        internal ProcessReader(IntPtr processHandle) => _processHandle = processHandle;

        [DllImport("ntdll.dll")]
        private static extern int NtReadVirtualMemory([In] IntPtr processHandle, [In, Optional] IntPtr baseAddress, [In] IntPtr buffer, [In] IntPtr bufferSize, [Out, Optional] out IntPtr returnLength);

        [DllImport("ntdll.dll")]
        private static extern int NtWow64ReadVirtualMemory64(IntPtr processHandle, ulong baseAddress, ref ulong buffer, long bufferSize, out long returnLength);

        [DllImport("ntdll.dll")]
        private static extern int NtWow64ReadVirtualMemory64(IntPtr processHandle, ulong baseAddress, ref UserProcessParametersWow64 buffer, long bufferSize, IntPtr returnLength);

        [DllImport("ntdll.dll")]
        private static extern int NtWow64ReadVirtualMemory64(IntPtr processHandle, ulong baseAddress, [MarshalAs(UnmanagedType.LPWStr)] string lpBuffer, long bufferSize, IntPtr returnLength);

        /// <summary>
        /// Copies length bytes from baseAddress in the target into an unmanaged buffer that the
        /// caller owns and has sized to at least length. It returns the byte count that the call
        /// reports.
        /// </summary>
        public int ReadIntoBuffer(IntPtr baseAddress, IntPtr buffer, int length)
        {
            int status = NtReadVirtualMemory(_processHandle, baseAddress, buffer, new IntPtr(length), out var bytesRead);
            if (status != 0)
                throw new Win32Exception(status);

            return bytesRead.ToInt32();
        }

        /// <summary>
        /// The destination is a single ulong, so length must be at most 8; ReadPtrWow64 passes
        /// exactly 8.
        /// </summary>
        public int ReadIntoBufferWow64(ulong baseAddress, ref ulong buffer, int length)
        {
            int status = NtWow64ReadVirtualMemory64(_processHandle, baseAddress, ref buffer, length, out var bytesRead);
            if (status != 0)
                throw new Win32Exception(status);

            return (int)bytesRead;
        }

        /// <summary>
        /// The unmanaged buffer is freed even if ReadIntoBuffer throws.
        /// </summary>
        public IntPtr ReadPtr(IntPtr baseAddress)
        {
            var h = Marshal.AllocHGlobal(IntPtr.Size);
            try
            {
                ReadIntoBuffer(baseAddress, h, IntPtr.Size);
                return Marshal.ReadIntPtr(h);
            }
            finally
            {
                Marshal.FreeHGlobal(h);
            }
        }

        public ulong ReadPtrWow64(ulong baseAddress)
        {
            ulong result = 0;
            ReadIntoBufferWow64(baseAddress, ref result, Marshal.SizeOf(result));
            return result;
        }

        /// <summary>
        /// Length in a counted string is in bytes and excludes any terminator; the overload below
        /// halves it to get a character count.
        /// </summary>
        public string ReadString(UnicodeStringBuffer unicodeStringBuffer)
        {
            return ReadString(unicodeStringBuffer.Buffer, unicodeStringBuffer.Length);
        }

        public string ReadString(UnicodeStringBuffer32 unicodeStringBuffer)
        {
            return ReadString(new IntPtr(unicodeStringBuffer.Buffer), unicodeStringBuffer.Length);
        }

        /// <summary>
        /// Reads exactly lengthInBytes and builds the string from a character count, so the source
        /// needs no terminator. For example, 24 bytes yields 12 UTF-16 characters.
        /// </summary>
        public string ReadString(IntPtr baseAddress, int lengthInBytes)
        {
            var h = Marshal.AllocHGlobal(lengthInBytes);
            try
            {
                ReadIntoBuffer(baseAddress, h, lengthInBytes);
                return Marshal.PtrToStringUni(h, lengthInBytes / 2);
            }
            finally
            {
                Marshal.FreeHGlobal(h);
            }
        }

        public string ReadStringWow64(UnicodeStringBuffer64 unicodeStringBuffer)
        {
            return ReadStringWow64(unicodeStringBuffer.Buffer, unicodeStringBuffer.Length);
        }

        public string ReadStringWow64(ulong baseAddress, int lengthInBytes)
        {
            // The returned string always has lengthInBytes / 2 characters; for example, a Length
            // of 40 gives 20.
            string resultData = new string('\0', lengthInBytes / 2);
            int status = NtWow64ReadVirtualMemory64(_processHandle, baseAddress, resultData, lengthInBytes, IntPtr.Zero);
            if (status != 0)
                throw new Win32Exception(status);

            return resultData;
        }

        /// <summary>
        /// Reads Marshal.SizeOf(T) bytes and marshals them into T, so T's marshaled layout must
        /// match the target's memory. ReadStruct&lt;uint&gt;, for example, reads 4 bytes.
        /// </summary>
        public T ReadStruct<T>(IntPtr baseAddress)
        {
            int size = Marshal.SizeOf(typeof(T));
            var h = Marshal.AllocHGlobal(size);
            try
            {
                ReadIntoBuffer(baseAddress, h, size);
                return (T)Marshal.PtrToStructure(h, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(h);
            }
        }

        /// <summary>
        /// Reads the whole UserProcessParametersWow64 span, up to the end of CommandLine, at a
        /// 64-bit address; a failed read throws rather than returning a partly filled structure.
        /// </summary>
        public UserProcessParametersWow64 ReadProcessParameterWow64(ulong baseAddress)
        {
            UserProcessParametersWow64 upp = new UserProcessParametersWow64();
            int status = NtWow64ReadVirtualMemory64(_processHandle, baseAddress, ref upp, Marshal.SizeOf(typeof(UserProcessParametersWow64)), IntPtr.Zero);
            if (status != 0)
                throw new Win32Exception(status);
            
            return upp;
        }


        /// <summary>
        /// Host-width current-directory record: a counted path followed by a handle. Only DosPath
        /// is read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct CurDir
        {
            public UnicodeStringBuffer DosPath;
            public IntPtr Handle;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct CurDir64
        {
            public UnicodeStringBuffer64 DosPath;
            public ulong Handle;
        }
        [StructLayout(LayoutKind.Sequential)]
        internal struct CurDir32
        {
            public UnicodeStringBuffer32 DosPath;
            public uint Handle;
        }

        /// <summary>
        /// 32-bit counted string: Length and MaximumLength in bytes, then a 4-byte address in the
        /// target; 8 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct UnicodeStringBuffer32
        {
            public ushort Length;
            public ushort MaximumLength;
            public uint Buffer;
        }

        /// <summary>
        /// Pointer is IntPtr, so the layout follows the host's width: 8 bytes in a 32-bit host and
        /// 16 in a 64-bit one.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct UnicodeStringBuffer
        {
            public ushort Length;
            public ushort MaximumLength;
            public IntPtr Buffer;
        }

        /// <summary>
        /// Default sequential alignment puts the ulong Buffer at offset 8, after 4 padding bytes,
        /// which gives the 16-byte 64-bit layout in any host.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct UnicodeStringBuffer64
        {
            public ushort Length;
            public ushort MaximumLength;
            public ulong Buffer;
        }

        /// <summary>
        /// Offsets follow the 32-bit RTL_USER_PROCESS_PARAMETERS layout, with 4-byte pointers in
        /// any host. Only the fields read here are declared.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        internal struct UserProcessParameters32
        {
            [FieldOffset(0x24)]
            public CurDir32 CurrentDirectory;     // Working Directory
            /// <summary>
            /// CurDir32 spans 0x24 to 0x30 (an 8-byte string plus a 4-byte handle), so the 8-byte
            /// strings follow at 0x30, 0x38 and 0x40.
            /// </summary>
            [FieldOffset(0x30)]
            public UnicodeStringBuffer32 DllPath;
            [FieldOffset(0x38)]
            public UnicodeStringBuffer32 ImagePathName;   // EXE Path
            [FieldOffset(0x40)]
            public UnicodeStringBuffer32 CommandLine;     // Executable Parameters
        }

        /// <summary>
        /// Offsets of the 64-bit layout. CurDir is 0x18 bytes here (a 16-byte string plus an 8-byte
        /// handle), so 0x38 plus 0x18 puts DllPath at 0x50, with 0x10-byte strings after it at 0x60
        /// and 0x70. The sizes hold only when IntPtr is 8 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        internal struct UserProcessParameters64
        {
            [FieldOffset(0x38)]
            public CurDir CurrentDirectory;     // Working Directory
            [FieldOffset(0x50)]
            public UnicodeStringBuffer DllPath;
            [FieldOffset(0x60)]
            public UnicodeStringBuffer ImagePathName;   // EXE Path
            [FieldOffset(0x70)]
            public UnicodeStringBuffer CommandLine;     // Executable Parameters
        }

        /// <summary>
        /// Same offsets as UserProcessParameters64, but with ulong addresses, so the sizes, and
        /// therefore the layout, hold in a 32-bit host too.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        internal struct UserProcessParametersWow64
        {
            [FieldOffset(0x38)]
            public CurDir64 CurrentDirectory;       // Working Directory
            [FieldOffset(0x50)]
            public UnicodeStringBuffer64 DllPath;
            [FieldOffset(0x60)]
            public UnicodeStringBuffer64 ImagePathName;       // EXE Path
            [FieldOffset(0x70)]
            public UnicodeStringBuffer64 CommandLine;         // Executable Parameters
        }

    }
}
