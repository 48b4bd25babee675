/*
 * Drives the camera flash through SunplusCamera.dll. The constructor opens the library. TurnOn and
 * TurnOff each read register 0x2043 on slave 0, set or clear bit 3, and write the byte back, so
 * the other bits keep their values. Exceptions from the native calls are rethrown as
 * FlashException, while Dispose closes the library and ignores any error.
 */
using System;
using System.Runtime.InteropServices;
using Briteza.GibbonGazeAccessories.Wpf;

namespace Briteza.GibbonGazeAccessories.Wpf.Flash
{
    public class GibbonGazeFlash : IGibbonGazeFlash
    {
        [DllImport("SunplusCamera.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SunplusCam_Init();

        [DllImport("SunplusCamera.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SunplusCam_UnInit();

        [DllImport("SunplusCamera.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetASICRegister(byte slaveId, short addr, byte regValue);

        [DllImport("SunplusCamera.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetASICRegister(byte slaveId, short addr, ref byte regValue);

        /// <summary>
        /// Becomes true only if SunplusCam_Init returns without throwing; its int result is
        /// discarded.
        /// </summary>
        public bool Initialized { get; set; }

        public GibbonGazeFlash()
        {
            try
            {
                SunplusCam_Init();
                Initialized = true;
            }
            catch (Exception e)
            {
                throw new FlashException("Failed to initialize Gibbon Gaze camera flash.", e);
            }
        }

        /// <summary>
        /// Exceptions are swallowed, so disposing never throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                SunplusCam_UnInit();
            }
            catch (Exception)
            {
            }
        }

        public void TurnOff()
        {
            try
            {
                byte regValue = 0;
                GetASICRegister(0, 0x2043, ref regValue);
                // Clearing only bit 3 keeps the rest of the register, e.g. 0x0F & 0xF7 = 0x07.
                regValue &= 0b11110111;
                SetASICRegister(0, 0x2043, regValue);
            }
            catch (Exception e)
            {
                throw new FlashException("Failed to turn off Gibbon Gaze camera flash.", e);
            }
        }

        public void TurnOn()
        {
            try
            {
                byte regValue = 0;
                GetASICRegister(0, 0x2043, ref regValue);
                // Setting only bit 3 keeps the rest of the register, e.g. 0x07 | 0x08 = 0x0F.
                regValue |= 0b00001000;
                SetASICRegister(0, 0x2043, regValue);
            }
            catch (Exception e)
            {
                throw new FlashException("Failed to turn on Gibbon Gaze camera flash.", e);
            }
        }
    }
}
