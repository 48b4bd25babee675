using System;
using System.Windows;
using Tobii.EyeX.Interaction.Foundation.Gaze;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core
{
    /// <summary>
    /// What the interactors visualizer draws: the points interactor searches are made from, as
    /// they are reported, and the current gaze point on the tracked screen.
    /// </summary>
    public class InteractorVisualizerViewModel : IInteractorVisualizer
    {
        private readonly IGazeManager _gazeManager;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;

        public event EventHandler<Vector2> SearchPointAdded = (sender, point) => { };

        public InteractorVisualizerViewModel(IGazeManager gazeManager, IEyeTrackingScreenProvider eyeTrackingScreenProvider)
        {
            _gazeManager = gazeManager;
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
        }

        public void VisualizeSearchPoint(Vector2 searchPoint)
        {
            SearchPointAdded(this, searchPoint);
        }

        /// <summary>
        /// The latest filtered gaze point in screen pixels of the tracked screen.
        /// </summary>
        public Point GetCurrentGazePoint()
        {
            var gazePoint = _gazeManager.LastLightlyFiltered.ToScreenSpace(_eyeTrackingScreenProvider.TrackedScreen().DeviceBounds);
            return new Point(gazePoint.X, gazePoint.Y);
        }
    }
}
