/*
 * Binds the Flush function code to a handle as a command with no input or output.
 */
using System.Runtime.InteropServices;
using Tobii.EyeX.Interaction.PtpDriverClient.DriverContract;

namespace Tobii.EyeX.Interaction.PtpDriverClient.DriverCommands
{
    public class FlushCommand : DriverVoidCommand
    {
        public FlushCommand(SafeHandle handle) : base(handle, FunctionCode.Flush)
        {
        }
    }
}
