/*
 * Runs animated zooms over a given number of steps in three ways: toward a position in a
 * direction, by a delta while centering a position, or at the center of the bounds.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Input.Runners
{
    public interface IZoomRunner
    {
        void Zoom(Rectangle zoomBounds, Vector2 position, ZoomDirection direction, int animationSteps, double zoomAreaMultiplier = 1);
        void ZoomWhileCentering(Rectangle zoomBounds, Vector2 position, double zoomDelta, int animationSteps, double zoomAreaMultiplier = 1);
        void ZoomAtCenter(Rectangle zoomBounds, double zoomDelta, int animationSteps);
    }
}
