using System;
using System.Windows.Media;
using Tobii.Tech.NETCommon.Mathematics;
using Color = System.Windows.Media.Color;

namespace Tobii.EyeX.Core
{
    /// <summary>
    /// Each Add method returns a handle, and disposing that handle is expected to remove the data
    /// source from the visualizer.
    /// </summary>
    public interface IEyeDataVisualizer
    {
        bool IsEnabled { get; }

        event EventHandler<Rectangle> ScreenBoundsChanged;
        
        IDisposable AddGazePointDataSource(IObservable<Vector2> gazePointObservable);
        /// <summary>
        /// pointWindowSize appears to bound how many recent points are shown for this source.
        /// </summary>
        IDisposable AddGazePointDataSource(IObservable<Vector2> gazePointObservable, Color dotColor, double dotSize, int pointWindowSize);
        
        IDisposable AddLineDataSource(IObservable<Vector2> source);
        IDisposable AddLineDataSource(IObservable<Vector2> source, Color lineColor, double lineThickness, int pointWindowSize);

        /// <summary>
        /// Each tuple carries a position, a double and a colour. showDots and showLines choose how
        /// the points are drawn.
        /// </summary>
        IDisposable AddDataSource(IObservable<Tuple<Vector2, double, Color>> source, Color lineColor, double lineThickness, int pointWindowSize, bool showDots, bool showLines);

        /// <summary>
        /// Used to signal the EyeDataVisualizer that is can forward to the next step.
        /// </summary>
        void SendStep();

        /// <summary>
        /// Is sent by the EyeDataVisualizer to show that a new step instruction have to be given.
        /// </summary>
        event EventHandler Step;
    }
}
