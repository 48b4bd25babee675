#region Imports

using System;

#endregion

namespace Briteza.EyeTracking.Configuration.Calibration
{
    /// <summary>
    /// Represents an event that has been fired because of a failure during calibration.
    /// </summary>
    /// <seealso cref="EventArgs"/>
    public class CalibrationFailureResultEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationFailureResultEventArgs" /> class.
        /// </summary>
        /// <param name="phase">The calibration phase.</param>
        /// <param name="reason">The reason.</param>
        /// <param name="exception">The exception.</param>
        public CalibrationFailureResultEventArgs(CalibrationPhase phase, CalibrationError reason, Exception exception = null)
        {
            // Phase and Reason are always supplied. Phase names the step that failed, for example
            // CollectData while gathering a point.
            this.Phase = phase;
            this.Reason = reason;
            // Null when the failure had no underlying exception, since it is optional in the
            // constructor.
            this.Exception = exception;
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the calibration phase that failed.
        /// </summary>
        /// <value>
        /// The calibration phase that failed.
        /// </value>
        public CalibrationPhase Phase { get; }

        /// <summary>
        /// Gets the reason for the calibration failure.
        /// </summary>
        /// <value>
        /// The calibration failure reason.
        /// </value>
        public CalibrationError Reason { get; }

        /// <summary>
        /// Gets the <see cref="Exception"/> that caused the calibration failure.
        /// </summary>
        /// <value>
        /// The exception causing the calibration failure.
        /// </value>
        public Exception Exception { get; }
        #endregion Properties
    }
}
