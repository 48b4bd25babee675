/*
 * Three zoom entry points that all take the application's bounding rectangle and a double zoom
 * value; ZoomWhileCentering and ZoomAtGazePosition also take a gaze point as a Vector2, while
 * ZoomAtCenter does not.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors.ZoomInteraction
{
    public interface IZoom
    {
        void ZoomWhileCentering(Vector2 gazePoint, Rectangle applicationBounds, double zoomValue);
        void ZoomAtCenter(Rectangle applicationBounds, double zoomValue);
        void ZoomAtGazePosition(Vector2 gazePoint, Rectangle applicationBounds, double zoomValue);
    }
}
