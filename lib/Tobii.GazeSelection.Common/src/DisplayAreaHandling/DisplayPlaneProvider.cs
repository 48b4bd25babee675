namespace Tobii.GazeSelection.Common.DisplayAreaHandling
{
    using System;
    using System.Windows;

    /// <summary>
    /// The physical size of the display plane, in millimetres.
    /// </summary>
    public interface IDisplayPlaneProvider
    {
        event EventHandler<SizeUpdatedEventArgs> SizeUpdated;

        Size MillimeterSize { get; }
    }

    public class SizeUpdatedEventArgs : EventArgs
    {
        public SizeUpdatedEventArgs(Size size)
        {
            Size = size;
        }

        public Size Size { get; private set; }
    }

    /// <summary>
    /// The display plane of the user's setup; 0 by 0 mm until a size is given.
    /// </summary>
    public class DisplayPlaneProvider : IDisplayPlaneProvider
    {
        private Size _millimeterSize;

        public DisplayPlaneProvider()
        {
        }

        public DisplayPlaneProvider(double width, double height)
        {
            _millimeterSize = new Size(width, height);
        }

        public event EventHandler<SizeUpdatedEventArgs> SizeUpdated;

        public Size MillimeterSize
        {
            get { return _millimeterSize; }
        }

        /// <summary>
        /// Only a real change raises SizeUpdated.
        /// </summary>
        public void UpdateSize(Size size)
        {
            if (size == _millimeterSize)
            {
                return;
            }

            _millimeterSize = size;
            SizeUpdated?.Invoke(this, new SizeUpdatedEventArgs(size));
        }
    }
}
