/*
 * Reads one GestureData from the driver asynchronously with the GetFeatureReport function code
 * over overlapped I/O.
 */
using System.Runtime.InteropServices;
using Tobii.EyeX.Interaction.PtpDriverClient.DriverContract;

namespace Tobii.EyeX.Interaction.PtpDriverClient.DriverCommands
{
    public class ReadGestureCommand : DriverToClientCommand<GestureData>
    {
        public ReadGestureCommand(SafeHandle handle) : base(handle, FunctionCode.GetFeatureReport)
        {
        }
    }
}
