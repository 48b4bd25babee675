using System;

namespace Briteza.EyeTracking.Core.EyeTracker
{
    /// <summary>
    /// An eye tracker: reports where on the screen the user looks.
    /// </summary>
    public interface IEyeTracker
    {
        /// <summary>Raised for each filtered gaze point, in screen pixels.</summary>
        event EventHandler<GazePointEventArgs> FilteredGazePoint;
    }
}
