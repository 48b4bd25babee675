namespace Tobii.GazeViewer.Common.EyeTracking.GazePlots
{
    using System.Collections.Generic;

    /// <summary>
    /// The numbered fixations of one gaze-plot frame, in pixels of a plot of the given size.
    /// </summary>
    public interface IGazePlotCollection : IEnumerable<GazePlotFixation>
    {
        int Width { get; }

        int Height { get; }

        long MaximumFixationLength { get; }
    }
}
