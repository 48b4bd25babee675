/*
 * Custom interop marshaler that writes managed strings as zero-terminated UTF-8 into unmanaged
 * memory and reads such buffers back. The runtime takes the shared instance from GetInstance. It
 * calls MarshalManagedToNative before a native call, CleanUpNativeData afterwards to free the
 * buffer, and MarshalNativeToManaged for returned pointers.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace Tobii.EyeX.Common.Marshalling
{
    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/system.runtime.interopservices.custommarshaler.aspx
    /// </summary>
    public class Utf8Marshaler : ICustomMarshaler
    {
        private static Utf8Marshaler _instance;
        
        /// <summary>
        /// The cookie is ignored. One instance is created on the first call and returned from then
        /// on.
        /// </summary>
        public static ICustomMarshaler GetInstance(String cookie)
        {
            if (_instance == null)
            {
                _instance = new Utf8Marshaler();
            }
            return _instance;
        }
        
        public IntPtr MarshalManagedToNative(Object managedObj)
        {
            if (ReferenceEquals(managedObj, null))
            {
                return IntPtr.Zero;
            }

            var str = managedObj as string;
            if (str == null)
            {
                throw new MarshalDirectiveException(String.Format(CultureInfo.InvariantCulture, "The {0} does not support objects of type {1}.", typeof(Utf8Marshaler).Name, managedObj.GetType().Name));
            }

            // One byte beyond the UTF-8 maximum for str.Length chars leaves room for the
            // terminator. The zero fill makes that byte, and any unused tail, zero.
            int byteCount = Encoding.UTF8.GetMaxByteCount(str.Length) + 1;
            IntPtr buffer = Marshal.AllocHGlobal(byteCount);
            unsafe
            {
                byte* bufferPtr = (byte*)buffer;
                ZeroMemory(bufferPtr, byteCount);
                fixed (char* s = str)
                {
                    Encoding.UTF8.GetBytes(s, str.Length, (byte*)buffer, byteCount);
                }
            }
            return buffer;
        }

        public void CleanUpNativeData(IntPtr nativeData)
        {
            if (nativeData != IntPtr.Zero)
            {
                // Frees with FreeHGlobal to match the AllocHGlobal in MarshalManagedToNative.
                Marshal.FreeHGlobal(nativeData);
            }
        }

        public Int32 GetNativeDataSize()
        {
            // A value of -1 tells the marshaling runtime that the data is not a fixed-size value
            // type.
            return -1;
        }
        
        public Object MarshalNativeToManaged(IntPtr nativeData)
        {
            if (nativeData == IntPtr.Zero)
            {
                return null;    
            }

            // Copies the bytes before the first zero and then decodes them. The native buffer is
            // only read here, not freed.
            int byteCount = ZeroTerminatedLength(nativeData);
            byte[] utf8Bytes = new byte[byteCount];
            Marshal.Copy(nativeData, utf8Bytes, 0, byteCount);
            return Encoding.UTF8.GetString(utf8Bytes);
        }

        public void CleanUpManagedData(Object managedObj)
        {
        }

        private static unsafe int ZeroTerminatedLength(IntPtr s)
        {
            byte* ptr = (byte*)s;
            while (*ptr != 0)
            {
                ptr++;
            }
            return (int) (ptr - (byte*)s);
        }

        private static unsafe void ZeroMemory(byte* buffer, int size)
        {
            for (int i = 0; i < size; ++i)
            {
                buffer[i] = 0;
            }
        }
    }
}
