/*
 * Gaze filter configuration that passes a 105 millisecond window to the time-and-weight base, is
 * named LightlyFiltered and is drawn in half-transparent red (alpha 128).
 */
using System;
using System.Windows.Media;

namespace Tobii.EyeX.Core.Nodes
{
    internal class LightlyFilteredGazeDataNode : TimeAndWeightFilteredGazeDataNodeBase
    {
        public LightlyFilteredGazeDataNode(IEyeDataVisualizer eyeDataVisualizer, Framework.States.IStateManager stateManager, bool moreThanOneLink)
            : base(TimeSpan.FromMilliseconds(105), eyeDataVisualizer, stateManager, moreThanOneLink)
        { }

        protected override string FilterName { get { return "LightlyFiltered"; } }
        protected override Color GetVisualizationColor()
        {
            return Color.FromArgb(128, 255, 0, 0);
        }
    }
}
