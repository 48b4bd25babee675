/*
 * Warps the cursor to a target point within strict and relaxed bounds, keeps the last warp point
 * and the per-screen warp sources, and reports whether a warp happened recently.
 */
using System.Windows;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    public interface ICursorWarper
    {
        Vector2 LastWarpPoint { get; }
        bool WarpTo(Point target, Rectangle bounds, Rectangle relaxedBounds, bool requireDifferentScreens = true);
        bool HasRecentlyWarped();
        void ClearLastCursorOriginForAllScreens();
        bool TryGetLastWarpSourceForScreen(ScreenInformation screen, out Vector2 lastWarpPositionForScreen);
    }
}
