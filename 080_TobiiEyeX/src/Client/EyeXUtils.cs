/*
 * Turns two-call native queries into managed arrays and strings: a first call learns the needed
 * size, then a buffer of that size is allocated and filled by a second call. Overloads that take a
 * handle close over it to fit the plain delegate shapes. Overloads that return the data instead of
 * a ResultCode pass the code to InteropHelper.Validate.
 */
namespace Tobii.EyeX.Client
{
    using Tobii.EyeX.Framework;

    internal static class EyeXUtils
    {
        /// <summary>
        /// A null buffer makes the first call a size probe with a zero pointer, and Ok with size 0
        /// returns an empty array. A supplied buffer is tried at its own length and kept on Ok.
        /// Otherwise the array is reallocated to the size written back and the callee is called
        /// again; for example, a 4-slot buffer answered with 10 becomes 10 slots.
        /// </summary>
        public static ResultCode GetBufferData<T>(ref T[] buffer, GetBufferDelegate getBuffer)
        {
            ResultCode result;
            var bufferSize = 0;
            if (buffer == null)
            {
                result = getBuffer(System.IntPtr.Zero, ref bufferSize);
                if (result == ResultCode.Ok && bufferSize == 0)
                {
                    buffer = new T[bufferSize];
                    return result;
                }
            }
            else
            {
                bufferSize = buffer.Length;
                using (var pin = Pin.Create(buffer))
                {
                    result = getBuffer(pin, ref bufferSize);
                }
                if (result == ResultCode.Ok)
                {
                    return result;
                }
            }
            buffer = new T[bufferSize];
            using (var pin = Pin.Create(buffer))
            {
                result = getBuffer(pin, ref bufferSize);
            }
            return result;
        }

        public static T[] GetBufferData<T>(GetBufferDelegate getBuffer)
        {
            T[] buffer = null;
            InteropHelper.Validate(GetBufferData<T>(ref buffer, getBuffer));
            return buffer;
        }

        public static T[] GetBufferData<T>(HandleWrapper handle, GetBufferDataPInvokeDelegate getBuffer)
        {
            return GetBufferData<T>((nint bufferPtr, ref int bufferSize) => getBuffer(handle, bufferPtr, ref bufferSize));
        }

        public static TOutput[] GetObjects<TOutput>(HandleWrapper handle, GetBufferDataPInvokeDelegate getBuffer, Func<nint, TOutput> transform)
        {
            var handles = GetBufferData<nint>(handle, getBuffer);
            // Handles come back as nint values, and transform maps each one, in order, to an
            // output object.
            var output = Linq.ToArray(Linq.Select(handles, transform));
            return output;
        }

        public static ResultCode GetString(out string value, GetStringDelegate getString)
        {
            value = "";
            var stringSize = 0;
            var result = getString(null, ref stringSize);
            if (result != ResultCode.Ok) return result;

            if (stringSize == 0)
            {
                return ResultCode.Ok;
            }

            var stringBuilder = new System.Text.StringBuilder(stringSize);
            result = getString(stringBuilder, ref stringSize);
            if (result == ResultCode.Ok)
            {
                value = stringBuilder.ToString();
            }
            return result;
        }

        public static string GetString(HandleWrapper handle, GetStringPInvokeDelegate getString, int estimatedSize = 0)
        {
            return GetString((System.Text.StringBuilder stringBuilder, ref int stringSize) => getString(handle, stringBuilder, ref stringSize));
        }

        public static string GetString(GetStringDelegate getString)
        {
            string value;
            InteropHelper.Validate(GetString(out value, getString));
            return value;
        }
    }
}
