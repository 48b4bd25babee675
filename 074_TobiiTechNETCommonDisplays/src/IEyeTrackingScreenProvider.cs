using System;

namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    /// A <see cref="IEyeTrackingScreenProvider"/> manages a currently selected screen index (here on called tracked screen,
    /// and fires an event when the tracked screen changes relevancy. Relevancy changes include changing the approximate
    /// area of interest on a screen or moving the tracked screen to another physical monitor because of monitor
    /// reconfiguration
    /// </summary>
    public interface IEyeTrackingScreenProvider : ICurrentScreenConfigurationProvider
    {
        /// <summary>
        /// Index of currently tracked screen.
        /// </summary>
        int TrackedScreenIndex { get; }

        /// <summary>
        /// Event fired every time the tracked <see cref="IScreenAndDisplayConfiguration"/> has changed.
        /// Might change several times consecutively until state has stabilized
        /// </summary>
        event EventHandler<TrackedScreenAndDisplayConfigurationEventArgs> TrackedDisplaySettingsChanged;
    }
}
