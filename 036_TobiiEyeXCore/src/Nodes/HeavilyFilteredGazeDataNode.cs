/*
 * Sets up the shared time-and-weight gaze filter with a 300 ms time span, the name
 * "HeavilyFiltered", and a half-transparent green color for visualization.
 */
using System;
using System.Windows.Media;
using Tobii.EyeX.Common;
using Tobii.EyeX.Framework.States;

namespace Tobii.EyeX.Core.Nodes
{
    class HeavilyFilteredGazeDataNode : TimeAndWeightFilteredGazeDataNodeBase
    {
        public HeavilyFilteredGazeDataNode(
            IEyeDataVisualizer eyeDataVisualizer,
            IStateManager stateManager,
            bool moreThanOneLink)
            : base(TimeSpan.FromMilliseconds(300), eyeDataVisualizer, stateManager, moreThanOneLink)
        {
        }

        protected override string FilterName { get { return "HeavilyFiltered"; } }

        protected override Color GetVisualizationColor()
        {
            // An alpha of 128 out of 255 gives about half opacity over pure green.
            return Color.FromArgb(128, 0, 255, 0);
        }
    }
}
