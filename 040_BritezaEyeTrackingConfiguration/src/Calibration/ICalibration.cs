#region Imports

using System;
using System.Windows;

#endregion

namespace Briteza.EyeTracking.Configuration.Calibration
{
    /// <summary>
    /// Defines a calibration configurator that is used to calibrate an eye tracker.
    /// </summary>
    /// <seealso cref="IDisposable"/>
    public interface ICalibration : IDisposable
    {
        #region Events

        /// <summary>
        /// Occurs when the calibration completed successfully.
        /// </summary>
        event EventHandler<CalibrationResultEventArgs> Completed;

        /// <summary>
        /// Occurs when the calibration fails.
        /// </summary>
        event EventHandler<CalibrationFailureResultEventArgs> Failed;
        #endregion Events

        #region Properties

        /// <summary>
        /// Gets a value indicating whether this eye tracker is calibration.
        /// </summary>
        /// <value><c>true</c> if this eye tracker is calibration; otherwise, <c>false</c>.</value>
        bool IsCalibrating { get; }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Calibrates this instance.
        /// </summary>
        /// <returns><c>true</c> if the calibration was started successfully; otherwise, <c>false</c>.</returns>
        bool Calibrate();

        /// <summary>
        /// Cancels this calibration.
        /// </summary>
        /// <returns><c>true</c> if the calibration was cancelled successfully; otherwise, <c>false</c>.</returns>
        bool Cancel();

        /// <summary>
        /// Collects the data for a given point.
        /// </summary>
        /// <param name="point">The point to collect data for.</param>
        /// <returns><c>true</c> if collecting the data was successful; otherwise <c>false</c>.</returns>
        bool CollectData(Point point);

        /// <summary>
        /// Discards the data for a given point.
        /// </summary>
        /// <param name="point">The point to discard the data for.</param>
        /// <returns><c>true</c> if the data was successfully discarded; otherwise <c>false</c>.</returns>
        bool DiscardData(Point point);

        /// <summary>
        /// Completes this instance.
        /// </summary>
        /// <returns><c>true</c> if the actual calibration was completed; otherwise <c>false</c>.</returns>
        bool Complete();

        /// <summary>
        /// Applies this instance.
        /// </summary>
        /// <returns><c>true</c> if the calibration was successfully applied; otherwise <c>false</c>.</returns>
        bool Apply();

        /// <summary>
        /// Retrieves this instance.
        /// </summary>
        /// <returns>A serialized version of the calibration result.</returns>
        byte[] Retrieve();
        #endregion Methods
    }
}
