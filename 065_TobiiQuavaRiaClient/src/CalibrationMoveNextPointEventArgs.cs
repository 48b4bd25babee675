using System;
using System.Windows;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Event args for when a Move Next Point calibration event occurs.
    /// </summary>
    public sealed class CalibrationMoveNextPointEventArgs : EventArgs
    {
        #region Constructors
        /// <summary>
        /// Contructor.
        /// Sets the X and Y position of the next calibration point.
        /// </summary>
        /// <param name="x">The x position of the next calibration point.</param>
        /// <param name="y">The y position of the next calibration point.</param>
        public CalibrationMoveNextPointEventArgs(double x, double y)
        {
            // The coordinates are stored as given. NextPoint is settable, so one handler can
            // change the point the later handlers on the same event see.
            NextPoint = new Point(x, y);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets and sets the next calibration point to calibrate.
        /// </summary>
        public Point NextPoint { get; set; }
        #endregion
    }
}
