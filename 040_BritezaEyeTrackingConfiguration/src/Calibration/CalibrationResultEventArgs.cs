#region Imports

using System;

#endregion

namespace Briteza.EyeTracking.Configuration.Calibration
{
    /// <summary>
    /// Represents an event that has been fired because of the result of a user's calibration.
    /// </summary>
    /// <seealso cref="EventArgs"/>
    public class CalibrationResultEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationResultEventArgs" /> class.
        /// </summary>
        public CalibrationResultEventArgs() { }
        #endregion Constructors
    }
}
