using System;
using System.Runtime.InteropServices;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    /// <summary>
    /// The system's mouse pointer speed and acceleration, read and written through
    /// SystemParametersInfo; writes apply to the running session only.
    /// </summary>
    public static class SystemParametersHelper
    {
        private const uint SpiGetMouse = 0x0003;
        private const uint SpiSetMouse = 0x0004;
        private const uint SpiGetMouseSpeed = 0x0070;
        private const uint SpiSetMouseSpeed = 0x0071;
        private const uint SpifSendChange = 0x0002;

        private static readonly User32Facade User32 = new User32();

        /// <summary>
        /// The two mouse thresholds and the acceleration level of SPI_GETMOUSE.
        /// </summary>
        public struct MousePointerAcceleration
        {
            public int Threshold1;
            public int Threshold2;
            public int Acceleration;
        }

        /// <summary>
        /// 1 (slowest) to 20 (fastest); 10 is the Windows default.
        /// </summary>
        public static int MouseSpeed
        {
            get
            {
                var speed = 0;
                User32.SystemParametersInfo(SpiGetMouseSpeed, 0, ref speed, 0);
                return speed;
            }
            set { User32.SystemParametersInfo(SpiSetMouseSpeed, 0, new IntPtr(value), SpifSendChange); }
        }

        public static MousePointerAcceleration MouseAcceleration
        {
            get
            {
                var values = new int[3];
                var buffer = Marshal.AllocHGlobal(sizeof(int) * 3);
                try
                {
                    User32.SystemParametersInfo(SpiGetMouse, 0, buffer, 0);
                    Marshal.Copy(buffer, values, 0, 3);
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }

                return new MousePointerAcceleration { Threshold1 = values[0], Threshold2 = values[1], Acceleration = values[2] };
            }
            set
            {
                var buffer = Marshal.AllocHGlobal(sizeof(int) * 3);
                try
                {
                    Marshal.Copy(new[] { value.Threshold1, value.Threshold2, value.Acceleration }, 0, buffer, 3);
                    User32.SystemParametersInfo(SpiSetMouse, 0, buffer, SpifSendChange);
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }
    }
}
