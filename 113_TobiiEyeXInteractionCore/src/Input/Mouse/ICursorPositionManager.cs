using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    /// <summary>
    /// Manages cursor position, keeps track of the last virtual desktop cursor position that we set but also what said position should be restored to (if we know it).
    /// </summary>
    public interface ICursorPositionManager
    {
        /// <summary>
        /// Position to return the cursor to on Restore, or null if none is known.
        /// </summary>
        Vector2? RestorePosition { get;  }
        Vector2? CurrentPosition { get;  }
        Vector2 NormalizeToVirtualDesktop(Vector2 pixelPosition);

        /// <summary>
        /// By default a move clears the restore position; pass another mode to keep or record it.
        /// </summary>
        void MoveTo(Vector2 screenPixel, CursorPositionRestore restore = CursorPositionRestore.Clear);
        void Restore();
        void ClearRestorePosition();
    }
}
