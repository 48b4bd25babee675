/*
 * Sends a GestureRecognizerMode to the driver as its underlying integer with the SwitchMode
 * function code in a synchronous call.
 */
using System.Runtime.InteropServices;
using Tobii.EyeX.Interaction.PtpDriverClient.DriverContract;

namespace Tobii.EyeX.Interaction.PtpDriverClient.DriverCommands
{
    public class SwitchModeCommand : DriverFromClientCommand<GestureRecognizerMode>
    {
        public SwitchModeCommand(SafeHandle handle) : base(handle, FunctionCode.SwitchMode)
        {
        }
    }
}
