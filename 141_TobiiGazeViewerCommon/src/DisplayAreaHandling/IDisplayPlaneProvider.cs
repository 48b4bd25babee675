namespace Tobii.GazeViewer.Common.DisplayAreaHandling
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

        double MillimeterWidth { get; }

        double MillimeterHeight { get; }
    }

    public class SizeUpdatedEventArgs : EventArgs
    {
        public SizeUpdatedEventArgs(Size size)
        {
            Size = size;
        }

        public Size Size { get; private set; }
    }
}
