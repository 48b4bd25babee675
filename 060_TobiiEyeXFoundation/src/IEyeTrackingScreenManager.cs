using Tobii.EyeX.Common;

namespace Tobii.EyeX.Foundation
{
    /// <summary>
    /// Adds lookups of the screens beside the tracked screen to the combined screen interfaces.
    /// Read foundScreen only when the Try method returns true.
    /// </summary>
    public interface IEyeTrackingScreenManager : IEyeTrackingScreenProvider, IEyeTrackingScreenBoundsProvider, IScreenManager
    {
        /// <summary>
        /// Try to get the first neighbor to the left of the tracked screen.
        /// </summary>
        /// <param name="foundScreen">The first found eye tracking neighbor.</param>
        /// <returns>True if there is a neighbor; otherwise false.</returns>
        bool TryGetFirstScreenLeftOfTrackedScreen(out ScreenInformation foundScreen);

        /// <summary>
        /// Try to get the first neighbor to the right of the tracked screen.
        /// </summary>
        /// <param name="foundScreen">The first found eyetracking neighbor.</param>
        /// <returns>True if there is a neighbor; otherwise false.</returns>
        bool TryGetFirstScreenRightOfTrackedScreen(out ScreenInformation foundScreen);
    }
}
