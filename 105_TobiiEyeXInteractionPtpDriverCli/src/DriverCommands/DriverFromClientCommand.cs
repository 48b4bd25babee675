/*
 * Sends one value of T to the driver in a synchronous DeviceIoControl call with no output buffer,
 * throwing when the driver reports failure.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Tobii.EyeX.Interaction.PtpDriverClient.DriverContract;

namespace Tobii.EyeX.Interaction.PtpDriverClient.DriverCommands
{
    public class DriverFromClientCommand<T> : DriverCommandBase
    {
        public DriverFromClientCommand(SafeHandle handle, FunctionCode code) : base(handle, code)
        {
        }

        public virtual void Execute(T param)
        {
            // Enums are converted to their underlying integer type so they can be marshalled, and
            // the helper gives the byte size to allocate.
            var nativeHelper = new ManagedToNativeHelper<T>(param);
            var bufferParam = Marshal.AllocHGlobal(nativeHelper.NativeSize);

            bool success;
            try
            {
                // Copies the value into unmanaged memory; the buffer is freed in finally whether
                // or not the call succeeds.
                Marshal.StructureToPtr(nativeHelper.NativeValue, bufferParam, true);
                uint copiedBytes;
                
                success = DriverCommandBase.Native.DeviceIoControl(this.Handle, this.FunctionControlCode, bufferParam,
                    (uint)nativeHelper.NativeSize,
                    IntPtr.Zero, 0, out copiedBytes, IntPtr.Zero);
            }
            finally
            {
                Marshal.FreeHGlobal(bufferParam);
            }

            // Checked after the buffer is freed, so a failure still releases the memory before the
            // exception is thrown.
            if (!success)
            {
                throw new Exception("Couldn't send Enable/Disable command to driver");
            }
        }
    }
}
