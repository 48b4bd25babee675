/*
 * Pairs the raw calibration bytes with a result. Both are fixed at construction, and the array is
 * stored as given.
 */
using System;

namespace Tobii.Configuration.Common.Calibration
{
    public class CalibrationProcessEventArgs : EventArgs
    {
        public CalibrationProcessEventArgs(byte[] data, CalibrationResult result)
        {
            Calibration = data;
            Result = result;
        }

        public byte[] Calibration { get; private set; }
        public CalibrationResult Result { get; private set; }
    }
}
