/*
 * Measures and decodes zero-terminated UTF-8 text from a managed array or a native pointer. Each
 * decoder finds the length first and then decodes only that many bytes. A null array or zero
 * pointer gives null.
 */
using System;
using System.Text;

namespace Tobii.EyeX.Common.Marshalling
{
    public static class MarshalingHelper
    {
        #region Common<->Native utf8 buffer conversions
        /// <summary>
        /// Returns the index of the first zero byte, or the array length when there is none, so
        /// {65, 66, 0, 67} gives 2.
        /// </summary>
        public static int GetZeroTerminatedLength(byte[] buffer)
        {
            int i = 0;
            for (; i < buffer.Length && buffer[i] != 0; i++)
            {
            }
            return i;
        }

        #pragma warning disable 0465
        public static unsafe int GetZeroTerminatedLength(IntPtr buffer)
        {
            var p = (byte*)buffer;
            // Scans with no upper bound, so the memory must contain a zero byte. This overload
            // does not check for a zero pointer.
            while (*p != 0)
            {
                p++;
            }
            return (int)(p - (byte*)buffer);
        }
        #pragma warning restore 0465
        
        public static string GetZeroTerminatedUtf8String(byte[] buffer)
        {
            if (buffer == null)
            {
                return null;
            }

            int byteLength = GetZeroTerminatedLength(buffer);
            return Encoding.UTF8.GetString(buffer, 0, byteLength);
        }

        #pragma warning disable 0465
        public static unsafe string GetZeroTerminatedUtf8String(IntPtr buffer)
        {
            if (buffer == IntPtr.Zero)
            {
                return null;
            }

            int byteLength = GetZeroTerminatedLength(buffer);
            // Decodes exactly byteLength bytes, so the terminator is not part of the string.
            return new string((sbyte*)buffer, 0, byteLength, Encoding.UTF8);
        }
        #pragma warning restore 0465
        #endregion
    }
}
