/*
 * Declares three zoom operations taking application bounds and a zoom value; two also take a gaze
 * point, one zooms at the center.
 */
using Tobii.Tech.NETCommon.Mathematics;


namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors.ZoomInteraction
{
    public interface IZoom
    {
        void ZoomWhileCentering( Vector2 gazePoint, Rectangle applicationBounds, double zoomValue );
        void ZoomAtCenter( Rectangle applicationBounds, double zoomValue );
        void ZoomAtGazePosition(Vector2 gazePoint, Rectangle applicationBounds, double zoomValue);
    }
}
