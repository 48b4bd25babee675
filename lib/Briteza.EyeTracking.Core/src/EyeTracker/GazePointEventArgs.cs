using System;
using System.Windows;

namespace Briteza.EyeTracking.Core.EyeTracker
{
    public class GazePointEventArgs : EventArgs
    {
        public GazePointEventArgs(Point pointOnScreen)
        {
            PointOnScreen = pointOnScreen;
        }

        /// <summary>The gaze point in screen pixels.</summary>
        public Point PointOnScreen { get; }
    }
}
