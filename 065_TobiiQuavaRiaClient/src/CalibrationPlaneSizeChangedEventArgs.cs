using System;
using System.Windows;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Event args for Calibration Plane Size Changed event.
    /// </summary>
    public sealed class CalibrationPlaneSizeChangedEventArgs : EventArgs
    {
        #region Constructors
        /// <summary>
        /// Contructor.
        /// Sets the size of the new calibration plane.
        /// </summary>
        /// <param name="newSize">The size of the new calibration plane.</param>
        internal CalibrationPlaneSizeChangedEventArgs(Size newSize)
        {
            // The size is stored as given; Width and Height only read from it, so they can never
            // disagree with Size.
            Size = newSize;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Size of the new calibration plane.
        /// </summary>
        public Size Size { get; private set; }

        /// <summary>
        /// Width of the new calibration plane.
        /// </summary>
        public double Width { get { return Size.Width; } }

        /// <summary>
        /// Height of the new calibration plane.
        /// </summary>
        public double Height { get { return Size.Height; } }
        #endregion
    }
}
