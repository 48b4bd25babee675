/*
 * Issues a control code with no input or output buffers in a synchronous call, throwing if the
 * driver reports failure.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Tobii.EyeX.Interaction.PtpDriverClient.DriverContract;
using Tobii.EyeX.Interaction.PtpDriverClient;

namespace Tobii.EyeX.Interaction.PtpDriverClient.DriverCommands
{
    public class DriverVoidCommand : DriverCommandBase
    {
        public DriverVoidCommand(SafeHandle handle, FunctionCode code) : base(handle, code)
        {
        }
        
        public void Execute()
        {
            uint copiedBytes;
            // Null buffers with zero sizes and no Overlapped structure; only the success flag is
            // checked and copiedBytes is not used.
            var success = DriverCommandBase.Native.DeviceIoControl(this.Handle, this.FunctionControlCode, IntPtr.Zero, 0, IntPtr.Zero, 0, out copiedBytes, IntPtr.Zero);

            if (!success)
            {
                throw new Exception("Couldn't Flush command to driver");
            }
        }
    }
}
