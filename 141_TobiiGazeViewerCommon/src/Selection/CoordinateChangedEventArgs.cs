namespace Tobii.GazeViewer.Common.Selection
{
    using System;

    public class CoordinateChangedEventArgs : EventArgs
    {
        public CoordinateChangedEventArgs(CoordinateData newCoordinate)
        {
            NewCoordinate = newCoordinate;
        }

        public CoordinateData NewCoordinate { get; private set; }
    }
}
