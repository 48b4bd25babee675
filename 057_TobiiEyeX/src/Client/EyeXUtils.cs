/*
 * Wraps native calls that fill caller-provided memory using two calls: the first learns the
 * required size, and the second passes a pinned array or an allocated block of that size. The
 * generic overloads turn the raw results into arrays or strings and pass failures to
 * InteropHelper.Validate. The HandleWrapper overloads bind a handle into the callback, so the same
 * logic serves handle-based functions.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Tobii.EyeX.Common.Utils;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Client
{
    /// <summary>
    /// Utility functions used to call some API functions.
    /// </summary>
    internal static class EyeXUtils
    {
        public static ResultCode GetBufferData<T>(ref T[] buffer, GetBufferDelegate getBuffer)
        {
            ResultCode result;

            int dataSize = 0;

            // With no buffer, a call with a null pointer asks only for the size. A size of 0 with
            // Ok yields an empty array at once, and any other outcome falls through to allocate
            // dataSize elements and call again.
            if (buffer == null)
            {
                // Ask the server how big the array should be and initialize the array to zero size.
                result = getBuffer(IntPtr.Zero, ref dataSize);
                if (result == ResultCode.Ok && dataSize == 0)
                {
                    buffer = new T[dataSize];
                    return result;
                }
            }
            else
            {
                dataSize = buffer.Length;
                // Pinning stops the garbage collector from moving the array while native code
                // writes into it.
                using (var pinnedBuffer = Pin.Create(buffer))
                {
                    result = getBuffer((IntPtr)(ScopedGCHandle)pinnedBuffer, ref dataSize);
                }

                // On any non-Ok result, the array is replaced by one of the size the call left in
                // dataSize, and the call is made once more.
                if (result == ResultCode.Ok)
                {
                    return result;
                }
            }

            // Get the actual data now
            buffer = new T[dataSize];
            using (var pinnedBuffer = Pin.Create(buffer))
            {
                result = getBuffer((IntPtr)(ScopedGCHandle)pinnedBuffer, ref dataSize);
            }

            return result;
        }

        public static T[] GetBufferData<T>(GetBufferDelegate getBuffer)
        {
            T[] value = null;
            InteropHelper.Validate(EyeXUtils.GetBufferData(ref value, getBuffer));
            return value;
        }

        public static T[] GetBufferData<T>(HandleWrapper handle, GetBufferDataPInvokeDelegate getBuffer)
        {
            return GetBufferData<T>((IntPtr pBuf, ref int size) => getBuffer(handle, pBuf, ref size));
        }

        public static TOutput[] GetObjects<TOutput>(this HandleWrapper handle, GetBufferDataPInvokeDelegate getBuffer, Func<IntPtr, TOutput> transform)
        {
            // The native side returns an array of pointers, and each one is passed through
            // transform in the same order.
            IntPtr[] array = GetBufferData<IntPtr>(handle, getBuffer);
            return array.Select(transform).ToArray();
        }

        public static ResultCode GetString(out string value, GetStringDelegate getString)
        {
            value = "";
            int size = 0;

            ResultCode result = getString(IntPtr.Zero, ref size);
            if (result != ResultCode.Ok)
            {
                return result;
            }

            if (size == 0)
            {
                return ResultCode.Ok;
            }

            byte[] asciiBytes = new byte[size];

            IntPtr asciiString = Marshal.AllocHGlobal(size);

            // The unmanaged block is freed in finally, so it is released even when the second call
            // or the copy throws.
            try
            {
                result = getString(asciiString, ref size);

                Marshal.Copy(asciiString, asciiBytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(asciiString);
            }

            // Decoding stops one byte short of size, so for size 6 the five bytes before the
            // terminator become the string.
            if (result == ResultCode.Ok)
            {
                // Exclude last \0 which has length 1.
                value = System.Text.UTF8Encoding.UTF8.GetString(asciiBytes, 0, (size - 1));
            }

            return result;
        }

        public static string GetString(this HandleWrapper handle, GetStringPInvokeDelegate getString, int estimatedSize = 0)
        {
            return GetString((IntPtr strPtr, ref int stringSize) => getString(handle, strPtr, ref stringSize));
        }

        public static string GetString(GetStringDelegate getString)
        {
            InteropHelper.Validate(GetString(out string value, getString));

            return value;
        }
    }
}
