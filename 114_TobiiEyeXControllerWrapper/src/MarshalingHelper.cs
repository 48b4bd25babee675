/*
 * Turns zero-terminated UTF-8 byte data into strings, from either a managed array or a raw native
 * pointer, by decoding everything up to the first zero byte. The string methods give null for null
 * input and use the matching length helper.
 */
using System;
using System.Text;

namespace Tobii.EyeXController.Wrapper
{
    internal static class MarshalingHelper
    {
        /// <summary>
        /// Stops at the first zero byte or at the array end, so {0x41, 0x42, 0, 0x43} gives 2 and
        /// an array with no zero gives its full length.
        /// </summary>
        public static int GetZeroTerminatedLength(byte[] buffer)
        {
            var size = 0;
            for (; size < buffer.Length && buffer[size] != 0; size++) { }
            return size;
        }

        /// <summary>
        /// Has no upper bound, so the pointer must lead to a zero byte inside readable memory.
        /// </summary>
        public static unsafe int GetZeroTerminatedLength(IntPtr buffer)
        {
            var currentCharacter = (byte*)buffer;
            for (; *currentCharacter != 0; currentCharacter++) { }
            return (int)(currentCharacter - (byte*)buffer);
        }

        public static string GetZeroTerminatedUtf8String(byte[] buffer)
        {
            if (buffer == null)
            {
                return null;
            }

            var bufferLength = GetZeroTerminatedLength(buffer);

            return Encoding.UTF8.GetString(buffer, 0, bufferLength);
        }

        public static unsafe string GetZeroTerminatedUtf8String(IntPtr buffer)
        {
            if (buffer == IntPtr.Zero)
            {
                return null;
            }

            var bufferLength = GetZeroTerminatedLength(buffer);

            // The sbyte* constructor decodes exactly bufferLength bytes as UTF-8, excluding the
            // terminator.
            return new string((sbyte*)buffer, 0, bufferLength, Encoding.UTF8);
        }
    }
}
