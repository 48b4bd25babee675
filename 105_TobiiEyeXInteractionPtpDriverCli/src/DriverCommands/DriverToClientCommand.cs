/*
 * Reads one fixed-size T from the driver with overlapped DeviceIoControl on a handle bound to the
 * thread pool. ExecuteAsync allocates an output buffer, packs an Overlapped with a completion
 * callback and returns a task at once. When the I/O completes, the callback either fails the task
 * or hands off to InputCompleted, which marshals the bytes into T. The buffer and packed
 * Overlapped are released in ExecuteAsync on an immediate error, or later in the callback.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using Tobii.EyeX.Interaction.PtpDriverClient.DriverContract;

namespace Tobii.EyeX.Interaction.PtpDriverClient.DriverCommands
{
    public class DriverToClientCommand<T> : DriverCommandBase
    {
        /// <summary>
        /// Win32 ERROR_IO_PENDING: the request was queued and will finish through the callback.
        /// </summary>
        private const int ErrorIoPending = 997;
        private readonly int _bufferSize;

        public DriverToClientCommand(SafeHandle handle, FunctionCode code) : base(handle, code)
        {
            // The output buffer size is fixed from T's marshalled size for every request made by
            // this object.
            _bufferSize = Marshal.SizeOf(typeof(T));
        }

        public virtual unsafe Task<T> ExecuteAsync()
        {
            var promise = new TaskCompletionSource<T>();
            var buffer = Marshal.AllocHGlobal(_bufferSize);

            IOCompletionCallback callback = (uint code, uint bytes, NativeOverlapped* overlap) =>
            {
                // A nonzero status or any byte count other than the full size of T fails the task;
                // memory is freed here because InputCompleted is not reached on this path.
                if (code != 0 || bytes != _bufferSize)
                {
                    Overlapped.Unpack(overlap);
                    Overlapped.Free(overlap);
                    Marshal.FreeHGlobal(buffer);
                    promise.SetException(new Exception("failed to execute DeviceIoControl using overlapped I/O ..."));
                    return;
                }

                InputCompleted(promise, buffer, overlap);
            };

            var overlapped = new Overlapped();

            // Pack pins the Overlapped and ties the callback to it; the returned NativeOverlapped
            // pointer has to be unpacked and freed once the request ends.
            var pOvl = overlapped.Pack(callback, null);
            try
            {
                uint copiedBytes;
                var success = DriverCommandBase.Native.DeviceIoControl(Handle, FunctionControlCode, IntPtr.Zero, 0, buffer, (uint)_bufferSize, out copiedBytes, pOvl);
                
                // An immediate success is still posted to the completion port, so the callback
                // checks that the full size of T came back and completes the task.
                if (!success)
                {
                    var errorText = Marshal.GetLastWin32Error();
                    // Only a non-pending error ends the request here; a pending request finishes
                    // in the callback.
                    if (errorText != ErrorIoPending)
                    {
                        Overlapped.Unpack(pOvl);
                        Overlapped.Free(pOvl);
                        Marshal.FreeHGlobal(buffer);

                        throw new Exception("failed to execute DeviceIoControl using overlapped I/O ...");
                    }
                }
            }
            catch (Exception exception)
            {
                // A synchronous failure is reported through the returned task instead of being
                // thrown to the caller.
                promise.SetException(exception);
            }

            return promise.Task;
        }

        private unsafe void InputCompleted(TaskCompletionSource<T> promise, IntPtr buffer,
            NativeOverlapped* overlapped)
        {
            T result;

            try
            {
                // Marshals the output bytes into a new T; the finally releases the Overlapped and
                // buffer even if marshalling throws.
                result = (T) Marshal.PtrToStructure(buffer, typeof(T));
            }
            finally
            {
                Overlapped.Unpack(overlapped);
                Overlapped.Free(overlapped);
                Marshal.FreeHGlobal(buffer);
            }

            // Set after cleanup, so the result is a managed copy that no longer depends on the
            // freed buffer.
            promise.SetResult(result);
        }
    }
}
