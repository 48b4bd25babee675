using System;
using System.Runtime.InteropServices;

namespace Tobii.Experience.Streaming.WindowsAdapter.Core.PowerManagementNativeMethods
{
    /// <summary>
    /// Reads the system's execution state (the flags that processes set to keep the system or
    /// display on) from the power manager.
    /// </summary>
    public sealed class WinApiPowerManagementWrapper : IWinApiPowerManagementWrapper
    {
        private const int SystemExecutionState = 16;

        [DllImport("powrprof.dll")]
        private static extern uint CallNtPowerInformation(int informationLevel, IntPtr inputBuffer, int inputBufferLength, out uint outputBuffer, int outputBufferLength);

        /// <summary>
        /// False also when the state cannot be read.
        /// </summary>
        public bool IsActivePowerState(InformationLevel informationLevel)
        {
            return CallNtPowerInformation(SystemExecutionState, IntPtr.Zero, 0, out var state, sizeof(uint)) == 0
                   && (state & (uint)informationLevel) != 0;
        }
    }
}
