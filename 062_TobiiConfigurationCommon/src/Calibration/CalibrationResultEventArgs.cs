/*
 * Pairs a calibration result with its CalibrationData. Both are set only in the constructor, and
 * the data object is stored by reference.
 */
using System;

namespace Tobii.Configuration.Common.Calibration
{
    public class CalibrationResultEventArgs : EventArgs
    {
        public CalibrationResultEventArgs(CalibrationResult result, CalibrationData calibrationData)
        {
            Result = result;
            CalibrationData = calibrationData;
        }

        public CalibrationData CalibrationData { get; private set; }
        public CalibrationResult Result { get; private set; }
    }
}
