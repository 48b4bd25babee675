using System;
using System.Windows;

namespace Tobii.GazeViewer.Common.DisplayAreaHandling
{
    /// <summary>
    /// Provides the physical dimension for the display plane in the user setup
    /// </summary>
    public class DisplayPlaneProvider : IDisplayPlaneProvider
    {
        private Size _millimeterSize;

        /// <summary>
        /// Returns the display plane size in millimeter units.
        /// </summary>
        /// <value>
        /// The display plane size in millimeter units.
        /// </value>
        public Size MillimeterSize
        {
            get { return _millimeterSize; }
            private set
            {
                // Only a real change raises SizeUpdated, so setting the same size twice notifies
                // listeners once.
                if (value != _millimeterSize)
                {
                    // The field is assigned before the event is raised, so handlers reading
                    // MillimeterSize already see the new value.
                    _millimeterSize = value;
                    OnSizeUpdated(value);
                }
            }
        }

        /// <summary>
        /// Returns the display plane width in millimeter units.
        /// </summary>
        /// <value>
        /// The display plane width in millimeter units.
        /// </value>
        public double MillimeterWidth => MillimeterSize.Width;

        /// <summary>
        /// Returns the display plane height in millimeter units.
        /// </summary>
        /// <value>
        /// The display plane height in millimeter units.
        /// </value>
        public double MillimeterHeight => MillimeterSize.Height;

        /// <summary>
        /// Event that is raised whenever the millimeter size is updated.
        /// </summary>
        public event EventHandler<SizeUpdatedEventArgs> SizeUpdated;

        /// <summary>
        /// Leaves the size at the default Size, which is 0 by 0 millimetres, until UpdateSize is
        /// called.
        /// </summary>
        public DisplayPlaneProvider()
        {
        }

        public DisplayPlaneProvider(double width, double height)
            : this(new Size(width, height))
        {
        }

        public DisplayPlaneProvider(Size millimeterSize)
        {
            // Writes the field directly, so construction never raises SizeUpdated.
            _millimeterSize = millimeterSize;
        }

        public void UpdateSize(Size size)
        {
            MillimeterSize = size;
        }

        public void UpdateSize(double width, double height)
        {
            UpdateSize(new Size(width, height));
        }

        /// <summary>
        /// Updates the size of a DisplayPlane
        /// </summary>
        /// <param name="args">Size of the display plane in millimeters.</param>
        protected virtual void OnSizeUpdated(Size args)
        {
            // Copies the delegate before invoking it, so a subscriber leaving at the same time
            // cannot cause a null call; with no subscribers nothing happens.
            SizeUpdated?.Invoke(this, new SizeUpdatedEventArgs(args));
        }
    }
}
