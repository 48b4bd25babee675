using System;
using System.Threading.Tasks;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    /// <summary>
    /// Emulates mouse input: clicks at a position, continuous pans and zooms by wheel messages.
    /// </summary>
    public interface IMouseEmulator
    {
        event EventHandler<MouseEmulatorEventArgs> Emulated;

        bool Running { get; }

        bool StartPan(ContinuousPan pan, Func<Vector2> getAvailableStartPosition, double frameRate,
            IntPtr handle, MouseScrollAction mouseScrollAction, MouseKeys mouseKeys);

        Task ZoomWhileCentering(Vector2 gazePoint, Rectangle applicationBounds, double zoomValue, double panAreaMultiplier, int animationSteps);

        Task ZoomAtGazePosition(Vector2 gazePoint, Rectangle applicationBounds, double zoomValue, int animationSteps);

        Task ZoomAtCenter(Rectangle applicationBounds, double zoomValue, int animationSteps);

        void DragMouseThenScroll(Vector2 panStartPosition, Vector2 panEndPosition, Vector2 zoomPoint, bool needPan,
            double moveToCenterAmount, AnimationTime animationTime, bool hideCursorWhileScrolling = true);

        void LeftClick(Vector2 position, bool restoreOldPosition = true, bool hideCursor = false);

        void RightClick(Vector2 position, bool restoreOldPosition = true, bool hideCursor = false);

        void LeftDoubleClick(Vector2 position, bool restoreOldPosition = true, bool hideCursor = false);
    }
}
