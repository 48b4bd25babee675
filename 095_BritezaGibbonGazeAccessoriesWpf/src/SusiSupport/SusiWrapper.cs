/*
 * Declares the Susi4.dll entry points with DllImport's default Winapi calling convention. Each
 * entry returns a uint status, which GibbonGaze compares with SusiStatus.Success, and hands
 * outputs back through ref parameters.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Briteza.GibbonGazeAccessories.Wpf.SusiSupport
{
    public class SusiWrapper
    {
        private const string DllName = @"Susi4.dll";

        [DllImport(DllName)]
        public static extern uint SusiLibInitialize();

        [DllImport(DllName)]
        public static extern uint SusiLibUninitialize();

        [DllImport(DllName)]
        public static extern uint SusiComponentGetCtrl(uint id, ref uint ctrl);
        
        [DllImport(DllName)]
        public static extern uint SusiComponentSetCtrl(uint id, uint ctrl);

        [DllImport(DllName)]
        public static extern uint SusiLedGetIntensity(uint id, ref uint intensity);

        [DllImport(DllName)]
        public static extern uint SusiLedSetIntensity(uint id, uint intensity);

        [DllImport(DllName)]
        public static extern uint SusiTouchpadBtnGetCtrl(uint touchpadId, uint buttonId, ref uint ctrl);

        [DllImport(DllName)]
        public static extern uint SusiTouchpadBtnSetCtrl(uint touchpadId, uint buttonId, uint ctrl);

        [DllImport(DllName)]
        public static extern uint SusiBoardGetValue(uint id, ref uint value);

        /// <summary>
        /// The StringBuilder is marshaled as an ANSI buffer, and bufLen passes its capacity in by
        /// reference.
        /// </summary>
        [DllImport(DllName)]
        public static extern uint SusiBoardGetStringA(uint id, StringBuilder value, ref uint bufLen);

        /// <summary>
        /// Reads a 16-bit word from the device at addr on bus id, using cmd as the command.
        /// </summary>
        [DllImport(DllName)]
        public static extern uint SusiSMBReadWord(uint id, byte addr, byte cmd, ref ushort value);
        
    }
}
