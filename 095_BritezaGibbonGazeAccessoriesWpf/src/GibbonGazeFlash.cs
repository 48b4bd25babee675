/*
 * Switches a camera flash by calling a native camera library through P/Invoke with the Cdecl
 * calling convention. The constructor initializes the library and Dispose uninitializes it, so
 * TurnOn and TurnOff are meant to run between the two. Both change bit 0x08 of register 0x2043 on
 * slave 0 by reading the byte, changing that bit and writing the byte back, so the other bits keep
 * the values read.
 */
using System;
using System.Runtime.InteropServices;

namespace Briteza.GibbonGazeAccessories.Wpf
{
    /// <summary>
    /// Class that manages camera flash for Gibbon Gaze in Windows platforms
    /// </summary>
    public class GibbonGazeFlash : IDisposable
    {
        [DllImport("SunplusCamera.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SunplusCam_Init();

        [DllImport("SunplusCamera.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SunplusCam_UnInit();

        [DllImport("SunplusCamera.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetASICRegister(byte slaveId, Int16 addr, byte regValue);

        [DllImport("SunplusCamera.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetASICRegister(byte slaveId, Int16 addr, ref byte regValue);

        public GibbonGazeFlash()
        {
            try
            {
                SunplusCam_Init();
            }
            catch (Exception ex)
            {
                // Exceptions from the native call, such as the library failing to load, are
                // rethrown as a FlashException with the original as its inner exception.
                throw new FlashException("Failed to initialize Gibbon Gaze camera flash.", ex);
            }
        }

        public void Dispose()
        {
            try
            {
                SunplusCam_UnInit();
            }
            catch (Exception)
            {
                // ignore any errors
            }
        }

        public void TurnOff()
        {
            try
            {
                byte reg = 0;
                GetASICRegister(0, 0x2043, ref reg);
                // Clears only bit 3; for example, a read value of 0x0C is written back as 0x04.
                reg = (byte)(reg & ~(byte)0x08);
                SetASICRegister(0, 0x2043, reg);
            }
            catch (Exception ex)
            {
                throw new FlashException("Failed to turn off Gibbon Gaze camera flash.", ex);
            }
        }

        public void TurnOn()
        {
            try
            {
                byte reg = 0;
                GetASICRegister(0, 0x2043, ref reg);
                // Sets only bit 3; for example, a read value of 0x04 is written back as 0x0C.
                reg |= (byte)0x08;
                SetASICRegister(0, 0x2043, reg);
            }
            catch (Exception ex)
            {
                throw new FlashException("Failed to turn on Gibbon Gaze camera flash.", ex);
            }
        }
    }
}
