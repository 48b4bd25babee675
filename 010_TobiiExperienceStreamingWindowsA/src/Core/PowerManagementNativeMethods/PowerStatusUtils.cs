using System.Runtime.InteropServices;
using Tobii.Experience.Streaming.Domain.Streams.Windows.PowerStatus;
using Tobii.Experience.Streaming.Domain.Windows;

namespace Tobii.Experience.Streaming.WindowsAdapter.Core.PowerManagementNativeMethods
{
    /// <summary>
    /// Reads the power source and battery level from the system power status.
    /// </summary>
    public sealed class PowerStatusUtils : IPowerStatusUtils
    {
        private const byte UnknownBatteryLifePercent = 255;

        [StructLayout(LayoutKind.Sequential)]
        private struct SystemPowerStatus
        {
            public byte ACLineStatus;
            public byte BatteryFlag;
            public byte BatteryLifePercent;
            public byte SystemStatusFlag;
            public int BatteryLifeTime;
            public int BatteryFullLifeTime;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetSystemPowerStatus(out SystemPowerStatus status);

        /// <summary>
        /// The battery level is -1 when the system does not know it.
        /// </summary>
        public bool GetSystemPowerStatus(out PowerStatus powerStatus)
        {
            powerStatus = new PowerStatus { PowerSource = PowerSource.Unknown, BatteryLevel = -1 };
            if (!GetSystemPowerStatus(out SystemPowerStatus status))
            {
                return false;
            }

            powerStatus.PowerSource = status.ACLineStatus == 0 ? PowerSource.Offline
                : status.ACLineStatus == 1 ? PowerSource.Online : PowerSource.Unknown;
            powerStatus.BatteryLevel = status.BatteryLifePercent == UnknownBatteryLifePercent ? -1 : status.BatteryLifePercent;
            return true;
        }
    }
}
