using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Tobii.EyeX.Windows.Core
{
    /// <summary>
    /// Reads memory of another process through the handle given at construction. The handle is
    /// never closed here, so the caller keeps ownership, and it needs read access. Every failed
    /// read throws with the non-zero status.
    /// </summary>
    class ProcessReader
    {
        /// <summary>
        /// Offsets follow the native process parameters block of a 32-bit process. CurDir is 12
        /// bytes (an 8-byte string record plus a 4-byte handle), so 36 + 12 puts DllPath at 48.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        internal struct UserProcessParameters32
        {
            [FieldOffset(036)] public CurDir CurrentDirectory;
            [FieldOffset(048)] public UnicodeStringBuffer DllPath;
            [FieldOffset(056)] public UnicodeStringBuffer ImagePathName;
            [FieldOffset(064)] public UnicodeStringBuffer CommandLine;
        }

        /// <summary>
        /// Same block for a 64-bit process read from a 64-bit process. CurDir is 24 bytes, so 56 +
        /// 24 puts DllPath at 80, and each string record is 16 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        internal struct UserProcessParameters64
        {
            [FieldOffset(056)] public CurDir CurrentDirectory;
            [FieldOffset(080)] public UnicodeStringBuffer DllPath;
            [FieldOffset(096)] public UnicodeStringBuffer ImagePathName;
            [FieldOffset(112)] public UnicodeStringBuffer CommandLine;
        }

        /// <summary>
        /// 64-bit layout with fixed 64-bit fields, so a 32-bit process can hold a 64-bit target's
        /// block. Its marshaled size is 112 + 16 = 128 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        internal struct UserProcessParametersWow64
        {
            [FieldOffset(056)] public CurDir64 CurrentDirectory;
            [FieldOffset(080)] public UnicodeStringBuffer64 DllPath;
            [FieldOffset(096)] public UnicodeStringBuffer64 ImagePathName;
            [FieldOffset(112)] public UnicodeStringBuffer64 CommandLine;
        }

        internal struct CurDir
        {
            public UnicodeStringBuffer DosPath;
            public IntPtr Handle;
        }

        internal struct CurDir64
        {
            public UnicodeStringBuffer64 DosPath;
            public UInt64 Handle;
        }

        /// <summary>
        /// Length counts bytes, not characters, and excludes any terminator.
        /// </summary>
        internal struct UnicodeStringBuffer
        {
            public ushort Length;
            public ushort MaximumLength;
            public IntPtr Buffer;
        }

        internal struct UnicodeStringBuffer64
        {
            public ushort Length;
            public ushort MaximumLength;
            public UInt64 Buffer;
        }

        readonly IntPtr _processHandle;

        [DllImport("ntdll.dll")]
        private static extern int NtReadVirtualMemory(
            [In] IntPtr processHandle,
            [In, Optional] IntPtr baseAddress,
            [In] IntPtr buffer,
            [In] IntPtr bufferSize,
            [Out, Optional] out IntPtr returnLength);

        /// <summary>
        /// These overloads take 64-bit addresses so a 32-bit process can read a 64-bit target.
        /// </summary>
        [DllImport("ntdll.dll")]
        private static extern int NtWow64ReadVirtualMemory64(
            IntPtr processHandle,
            UInt64 baseAddress,
            ref UInt64 buffer,
            Int64 bufferSize,
            out IntPtr sizeRead);

        [DllImport("ntdll.dll")]
        private static extern int NtWow64ReadVirtualMemory64(
            IntPtr processHandle,
            UInt64 baseAddress,
            ref UserProcessParametersWow64 buffer,
            Int64 bufferSize,
            IntPtr sizeRead);

        [DllImport("ntdll.dll")]
        private static extern int NtWow64ReadVirtualMemory64(
            IntPtr processHandle,
            UInt64 baseAddress,
            [MarshalAs(UnmanagedType.LPWStr)] string lpBuffer,
            Int64 bufferSize,
            IntPtr sizeRead);

        internal ProcessReader(IntPtr processHandle)
        {
            _processHandle = processHandle;
        }

        public int ReadIntoBuffer(IntPtr baseAddress, IntPtr buffer, int length)
        {
            // Read bytes from the process at the specified address into the provided buffer
            IntPtr sizeRead;
            int status = NtReadVirtualMemory(_processHandle, baseAddress, buffer, new IntPtr(length), out sizeRead);

            if (status != 0)
            {
                throw new Win32Exception(status);
            }

            return sizeRead.ToInt32();
        }

        public int ReadIntoBufferWow64(UInt64 baseAddress, ref UInt64 buffer, int length)
        {
            // Read bytes from the process at the specified address into the provided buffer
            IntPtr sizeRead;
            int status = NtWow64ReadVirtualMemory64(_processHandle, baseAddress, ref buffer, length, out sizeRead);

            if (status != 0)
            {
                throw new Win32Exception(status);
            }

            return sizeRead.ToInt32();
        }

        /// <summary>
        /// Reads IntPtr.Size bytes, so the pointer width is that of this process, not of the
        /// target.
        /// </summary>
        public IntPtr ReadPtr(IntPtr baseAddress)
        {
            // Read an IntPtr from the process at the specified address

            // Allocate space in our process to receive len bytes from the target process
            IntPtr buffer = Marshal.AllocHGlobal(IntPtr.Size);
            try
            {
                ReadIntoBuffer(baseAddress, buffer, IntPtr.Size);

                // Read the received value
                IntPtr ret = Marshal.ReadIntPtr(buffer);

                return ret;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public UInt64 ReadPtrWow64(UInt64 baseAddress)
        {
            // Read an IntPtr from the process at the specified address

            UInt64 buffer = 0;
            ReadIntoBufferWow64(baseAddress, ref buffer, Marshal.SizeOf(buffer));

            return buffer;
        }

        public string ReadString(UnicodeStringBuffer unicodeStringBuffer)
        {
            // Read a string from the process using the details in the UnicodeStringBuffer structure
            return ReadString(unicodeStringBuffer.Buffer, unicodeStringBuffer.Length);
        }

        /// <summary>
        /// The byte count is halved into characters: 20 bytes give 10 chars, and an odd count drops
        /// its last byte. No terminator is needed because the length is explicit.
        /// </summary>
        public string ReadString(IntPtr baseAddress, int lengthInBytes)
        {
            // Allocate space in our process to receive len bytes from the target process
            IntPtr buffer = Marshal.AllocHGlobal(lengthInBytes);
            try
            {
                ReadIntoBuffer(baseAddress, buffer, lengthInBytes);

                // Get a .NET friendly version of the data
                // *Unicode var and method used, depends on if strings will be ANSI or not
                string s = Marshal.PtrToStringUni(buffer, lengthInBytes / sizeof(char));

                return s;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public string ReadStringWow64(UnicodeStringBuffer64 unicodeStringBuffer)
        {
            // Read a string from the process using the details in the UnicodeStringBuffer structure
            return ReadStringWow64(unicodeStringBuffer.Buffer, unicodeStringBuffer.Length);
        }

        /// <summary>
        /// The string is preallocated with lengthInBytes / 2 zero chars to receive the read.
        /// </summary>
        public string ReadStringWow64(UInt64 baseAddress, int lengthInBytes)
        {
            // Read bytes from the process at the specified address into the provided buffer
            string s = new string((char) 0, lengthInBytes/sizeof (char));
            int status = NtWow64ReadVirtualMemory64(_processHandle, baseAddress, s, lengthInBytes, IntPtr.Zero);

            if (status != 0)
            {
                throw new Win32Exception(status);
            }

            return s;
        }


        /// <summary>
        /// T must be marshalable. Exactly Marshal.SizeOf(T) bytes are read from baseAddress.
        /// </summary>
        public T ReadStruct<T>(IntPtr baseAddress)
        {
            // Using the specified structure type's size, read from the process and marshal the data into the structure

            // Find the size of the structure type
            int len = Marshal.SizeOf(typeof (T));

            // Allocate space in our process to receive the structure from the target process
            IntPtr buffer = Marshal.AllocHGlobal(len);
            try
            {
                ReadIntoBuffer(baseAddress, buffer, len);

                T ret = (T) Marshal.PtrToStructure(buffer, typeof (T));

                return ret;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Reads the whole 128-byte block in a single call.
        /// </summary>
        public UserProcessParametersWow64 ReadProcessParameterWow64(UInt64 baseAddress)
        {
            var result = new UserProcessParametersWow64();

            int status = NtWow64ReadVirtualMemory64(_processHandle, 
                                                    baseAddress, 
                                                    ref result,
                                                    Marshal.SizeOf(typeof(UserProcessParametersWow64)),
                                                    IntPtr.Zero);
            if (status != 0)
            {
                throw new Win32Exception(status);
            }
            return result;
        }
    }
}
