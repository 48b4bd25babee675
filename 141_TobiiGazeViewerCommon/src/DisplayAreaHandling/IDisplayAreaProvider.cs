namespace Tobii.GazeViewer.Common.DisplayAreaHandling
{
    using System;
    using System.Windows;

    /// <summary>
    /// The screen gaze is tracked on: its bounds in pixels and in device independent units.
    /// </summary>
    public interface IDisplayAreaProvider : IDisposable
    {
        event EventHandler<EventArgs> DisplayAreaChanged;

        double DiuHeight { get; }

        double DiuWidth { get; }

        double DiuTop { get; }

        double DiuLeft { get; }

        DiuSize DiuSize { get; }

        int PixelWidth { get; }

        int PixelHeight { get; }

        Point UpperLeftCornerPixelPoint { get; }

        /// <summary>
        /// The screen's device name; setting an unknown one selects the primary screen.
        /// </summary>
        string ScreenDeviceName { get; set; }
    }
}
