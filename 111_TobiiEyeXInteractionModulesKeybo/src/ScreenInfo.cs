/*
 * Exposes the tracked screen's DIU height, left and width together with its screen bounds. Each
 * call reads the two injected providers again, so no value is cached here.
 */
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight
{
    public class ScreenInfo : IScreenInfo
    {
        private readonly IEyeTrackingScreenProvider _eytrEyeTrackingScreenProvider;
        private readonly IEyeTrackingScreenBoundsProvider _screenBoundsProvider;

        public ScreenInfo(IEyeTrackingScreenProvider eytrEyeTrackingScreenProvider, IEyeTrackingScreenBoundsProvider screenBoundsProvider)
        {
            _eytrEyeTrackingScreenProvider = eytrEyeTrackingScreenProvider;
            _screenBoundsProvider = screenBoundsProvider;
        }

        /// <summary>
        /// GazeStrategy compares the smoothed gaze Y against this height to decide whether the user
        /// is looking at the keyboard.
        /// </summary>
        public double GetDiuScreenHeight()
        {
            return _eytrEyeTrackingScreenProvider.TrackedScreen.GetDiuScreenHeight();
        }

        public double GetDiuScreenLeft()
        {
            return _eytrEyeTrackingScreenProvider.TrackedScreen.GetDiuScreenLeft();
        }

        public double GetDiuScreenWidth()
        {
            return _eytrEyeTrackingScreenProvider.TrackedScreen.GetDiuScreenWidth();
        }

        /// <summary>
        /// Read from the provider on every access, unlike NormalizeFromScreen, which copies the
        /// bounds once.
        /// </summary>
        public Rectangle Bounds => _screenBoundsProvider.ScreenBounds;
    }
}
