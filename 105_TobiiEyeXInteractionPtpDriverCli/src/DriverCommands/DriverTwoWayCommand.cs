/*
 * Sends a TParam to the driver and reads back a TResult in one overlapped DeviceIoControl call.
 * ExecuteAsync marshals the parameter into one unmanaged buffer, allocates a second for the reply,
 * packs an Overlapped with a completion callback and returns a task. The callback fails the task
 * on an error status or a short reply; otherwise InputCompleted marshals the reply into TResult
 * and frees the result buffer and Overlapped. The parameter buffer is freed in ExecuteAsync's
 * finally as soon as the call returns, not by the callback.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using Tobii.EyeX.Interaction.PtpDriverClient.DriverContract;
using Tobii.EyeX.Interaction.PtpDriverClient;

namespace Tobii.EyeX.Interaction.PtpDriverClient.DriverCommands
{
    public class DriverTwoWayCommand<TParam, TResult> : DriverCommandBase
    {
        /// <summary>
        /// Win32 ERROR_IO_PENDING: the request was queued and completion will come through the
        /// callback.
        /// </summary>
        private const int ErrorIoPending = 997;
        private readonly int _bufferResultSize;

        public DriverTwoWayCommand(SafeHandle handle, FunctionCode code) : base(handle, code)
        {
            // The output size is fixed from TResult, and a short reply is reported as a failure
            // when the request completes.
            _bufferResultSize = Marshal.SizeOf(typeof(TResult));
        }

        public virtual unsafe Task<TResult> ExecuteAsync(TParam value)
        {
            var promise = new TaskCompletionSource<TResult>();
            // Enum parameters are converted to their underlying integer type before marshalling,
            // and NativeSize gives the input length.
            var nativeHelper = new ManagedToNativeHelper<TParam>(value);
            var bufferParam = Marshal.AllocHGlobal(nativeHelper.NativeSize);
            var bufferResult = Marshal.AllocHGlobal(_bufferResultSize);

            IOCompletionCallback callback = (code, bytes, overlap) =>
            {
                // Uses a less-than test: a nonzero status, or fewer bytes than TResult's
                // marshalled size, fails the task, for example 2 bytes when a 4-byte result is
                // expected.
                if (code != 0 || bytes < (uint)_bufferResultSize)
                {
                    Overlapped.Unpack(overlap);
                    Overlapped.Free(overlap);
                    Marshal.FreeHGlobal(bufferResult);
                    // The message carries the Win32 status and the byte count actually returned.
                    promise.SetException(new Exception("DeviceIoControl completed with error " + code + " and " + bytes + " bytes"));
                    return;
                }
                InputCompleted(promise, bufferResult, overlap);
            };

            var overlapped = new Overlapped();

            var pOvl = overlapped.Pack(callback, null);
            try
            {
                // Marshalling inside try means an exception here fails the task rather than
                // escaping, and the parameter buffer is still freed.
                Marshal.StructureToPtr(nativeHelper.NativeValue, bufferParam, true);
                uint copiedBytes;
                var success = DriverCommandBase.Native.DeviceIoControl(this.Handle, this.FunctionControlCode, bufferParam, (uint)nativeHelper.NativeSize,
                    bufferResult, (uint) _bufferResultSize, out copiedBytes, pOvl);
                
                // A synchronous success on an overlapped handle still queues a completion to the
                // port, so the callback completes the task in that case too.
                if (!success)
                {
                    var errorText = Marshal.GetLastWin32Error();
                    // Any error other than pending means no completion will arrive, so the result
                    // buffer and Overlapped are freed here before the task is failed.
                    if (errorText != ErrorIoPending)
                    {
                        Overlapped.Unpack(pOvl);
                        Overlapped.Free(pOvl);
                        Marshal.FreeHGlobal(bufferResult);
                        throw new Exception("failed to execute DeviceIoControl using overlapped I/O ...");
                    }
                }
            }
            catch (Exception exception)
            {
                promise.SetException(exception);
            }
            finally
            {
                // Runs on every path, releasing the parameter buffer as soon as DeviceIoControl
                // returns or throws.
                Marshal.FreeHGlobal(bufferParam);
            }

            return promise.Task;
        }

        private unsafe void InputCompleted(TaskCompletionSource<TResult> promise, IntPtr bufferResult,
            NativeOverlapped* overlapped)
        {
            TResult result;

            try
            {
                // Marshals the reply into TResult; for GestureDetectionStartStopResult this reads
                // two 16-bit values from 4 bytes.
                result = (TResult)Marshal.PtrToStructure(bufferResult, typeof(TResult));
            }
            finally
            {
                Overlapped.Unpack(overlapped);
                Overlapped.Free(overlapped);
                Marshal.FreeHGlobal(bufferResult);
            }

            // Completed after the native memory is released; the result is a managed copy.
            promise.SetResult(result);
        }
    }
}
