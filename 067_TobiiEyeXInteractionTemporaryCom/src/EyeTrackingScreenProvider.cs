/*
 * Works out which screen the eye tracker is following. The event args carry the tracked index
 * along with the new display configuration. The extension methods look that screen up on the
 * provider, fall back to the primary screen when the index is out of range, and test points
 * against the screen's device bounds.
 */
namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    using Tobii.Tech.NETCommon.Displays;
    using Tobii.Tech.NETCommon.Mathematics;

    public class TrackedScreenAndDisplayConfigurationEventArgs : ScreenAndDisplayConfigurationEventArgs
    {
        /// <summary>
        /// Index of the tracked screen in the new display configuration
        /// </summary>
        public TrackedScreenAndDisplayConfigurationEventArgs(IScreenAndDisplayConfiguration previous, IScreenAndDisplayConfiguration current, int currentTrackedScreenIndex) : base(previous, current)
        {
            this.TrackedScreenIndex = currentTrackedScreenIndex;
        }

        public int TrackedScreenIndex { get; }
        /// <summary>
        /// Unlike the provider extension below, this indexes with no range check and no
        /// primary-screen fallback.
        /// </summary>
        public ScreenInformation TrackedScreen => this.Current.Screens[this.TrackedScreenIndex];
    }

    public static class EyeTrackingScreenProviderExtensions
    {
        /// <summary>
        /// Get screen information about the tracked screen.
        /// </summary>
        public static ScreenInformation TrackedScreen(this IEyeTrackingScreenProvider provider)
        {
            var trackedScreenIndex = provider.TrackedScreenIndex;
            var screensAndDisplayConfiguration = provider.Current;
            // Example: with 2 screens, index 1 returns the second screen, while -1 or 2 returns
            // the primary screen.
            if (trackedScreenIndex >= 0 && trackedScreenIndex < screensAndDisplayConfiguration.Screens.Count)
            {
                return screensAndDisplayConfiguration.Screens[trackedScreenIndex];
            }

            return screensAndDisplayConfiguration.GetPrimaryScreen();
        }

        public static bool TrackedScreenContainsPoint(this IEyeTrackingScreenProvider provider, Vector2 screenPoint)
        {
            var potentiallyUpdatedPairedScreen = provider.TrackedScreen();
            return potentiallyUpdatedPairedScreen.DeviceBounds.Contains(screenPoint);
        }
    }
}
