using System;
using Tobii.QuavaRia.Client.Utilities;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Event args for when a calibration has finished.
    /// </summary>
    public sealed class CalibrationFinishedEventArgs : EventArgs
    {
        #region Constructors
        internal CalibrationFinishedEventArgs(Common.Data.CalibrationOperationOutcome outcome)
        {
            // The server enum is mapped to the client enum by EnumHelper, so the two enums must
            // keep matching members.
            Outcome = EnumHelper.ConvertEnumToEnum<Common.Data.CalibrationOperationOutcome, CalibrationOperationOutcome>(outcome);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets and sets the finish outcome of the calibration operation; OK or Interuppted.
        /// </summary>
        public CalibrationOperationOutcome Outcome { get; private set; }
        #endregion
    }
}
