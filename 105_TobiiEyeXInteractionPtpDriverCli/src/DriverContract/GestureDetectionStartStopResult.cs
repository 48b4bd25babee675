/*
 * Reply to a start or stop request: two 16-bit digitizer dimensions, 4 bytes in all, filled only
 * by marshalling.
 */
using System;

namespace Tobii.EyeX.Interaction.PtpDriverClient.DriverContract
{
    public struct GestureDetectionStartStopResult
    {
        private readonly UInt16 _digitizerWidth;
        private readonly UInt16 _digitizerHeight;

        public ushort DigitizerWidth
        {
            get { return _digitizerWidth; }
        }

        public ushort DigitizerHeight
        {
            get { return _digitizerHeight; }
        }
    }
}
