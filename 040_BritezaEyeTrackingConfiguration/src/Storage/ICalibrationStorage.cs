using System;
using Briteza.EyeTracking.Core.EyeTracker;

namespace Briteza.EyeTracking.Configuration.Storage
{
    /// <summary>
    /// Used that describes the functionality of a calibration storage.
    /// </summary>
    /// <seealso cref="IDisposable"/>
    public interface ICalibrationStorage : IDisposable
    {
        #region Methods

        /// <summary>
        /// Stores the given calibration data against TETC.DLL
        /// </summary>
        /// <param name="eyeTrackerUri">The eye tracker URI.</param>
        /// <param name="numberOfCalibrationPoints">The number of calibration points.</param>
        /// <param name="calibrationData">The calibration data.</param>
        void Store(Uri eyeTrackerUri, int numberOfCalibrationPoints, byte[] calibrationData);
        #endregion Methods
    }
}
