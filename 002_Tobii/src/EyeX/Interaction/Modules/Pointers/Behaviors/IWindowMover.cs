using System;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    public interface IWindowMover
    {
        /// <summary>
        /// Called before Move or Preview.
        /// </summary>
        void Init();

        /// <summary>
        /// Moves the specified window to its new position occupying the provided screen region
        /// </summary>
        /// <param name="window">The window handle to move</param>
        /// <param name="screenRegion">The destination screen region for the window</param>
        /// <param name="origin">The origin screen region in which the window previously was located</param>
        void Move(IntPtr window, IScreenRegion screenRegion, IScreenRegion origin);

        /// <summary>
        /// Make the specified window occupy the provided screen region as a preview,
        /// the window can later be moved (animating from its preview to normal window size) or
        /// canceleed by calling CancelPreview()
        /// </summary>
        /// <param name="window">The window handle to preview</param>
        /// <param name="screenRegion">The destination screen region for the window</param>
        /// <param name="origin">The origin screen region in which the window currently is located</param>
        /// <param name="previewError">Should the preview be in a error state resulting in an error style window surface</param>
        void Preview(IntPtr window, IScreenRegion screenRegion, IScreenRegion origin, bool previewError);

        /// <summary>
        /// Cancel the preview for a specified window
        /// </summary>
        /// <param name="window">The window to set back to its original position</param>
        void CancelPreview(IntPtr window);
    }
}
