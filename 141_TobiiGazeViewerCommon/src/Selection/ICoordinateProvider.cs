namespace Tobii.GazeViewer.Common.Selection
{
    using System;

    /// <summary>
    /// Raises each new gaze coordinate of a source while anyone listens.
    /// </summary>
    public interface ICoordinateProvider : IDisposable
    {
        event EventHandler<CoordinateChangedEventArgs> CoordinateChanged;
    }
}
