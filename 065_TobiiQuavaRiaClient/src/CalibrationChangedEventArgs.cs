using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Tobii.QuavaRia.Common.Data;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Event args for when a calibration has changed.
    /// </summary>
    public sealed class CalibrationChangedEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// The server result is wrapped once in a client CalibrationResult here. Every other
        /// property reads through that wrapper and holds no state of its own.
        /// </summary>
        internal CalibrationChangedEventArgs(Common.Data.CalibrationResult calibrationResult)
        {
            CalibrationResult = new CalibrationResult(calibrationResult);
        }

        #endregion

        #region Properties
        /// <summary>
        /// Points where the calibration dots were presented
        /// </summary>
        public ReadOnlyCollection<Point> CalibrationPoints { get { return CalibrationResult.CalibrationPoints; } }

        /// <summary>
        /// Raw screen-projected data from the right eye, target coordinates are relative to the screen.
        /// </summary>
        public ReadOnlyDictionary<Point, ReadOnlyCollection<Point>> DataRightEye { get { return CalibrationResult.DataRightEye; } }

        /// <summary>
        /// Raw screen-projected data from the left eye, target coordinates are relative to the screen.
        /// </summary>
        public ReadOnlyDictionary<Point, ReadOnlyCollection<Point>> DataLeftEye { get { return CalibrationResult.DataLeftEye; } }

        /// <summary>
        /// Detected left/right eyes
        /// </summary>
        public Eye DetectedEye { get { return CalibrationResult.DetectedEye; } }

        /// <summary>
        /// Returns the calibration grade
        /// </summary>
        public int Grade { get { return CalibrationResult.Grade; } }

        /// <summary>
        /// Returns true if calibration was one eyed, false if it was two eyed
        /// </summary>
        public bool IsOneEyed { get { return CalibrationResult.IsOneEyed; } }

        /// <summary>
        /// The full calibration result.
        /// </summary>
        public CalibrationResult CalibrationResult { get; private set; }
        #endregion
    }
}
