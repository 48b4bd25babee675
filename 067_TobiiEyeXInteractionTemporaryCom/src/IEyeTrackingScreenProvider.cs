using System;
using Tobii.Tech.NETCommon.Displays;

namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    /// <summary>
    /// Adds the tracked screen index and a display-settings change event to the current screen
    /// configuration; it must be disposed.
    /// </summary>
    public interface IEyeTrackingScreenProvider : ICurrentScreenConfigurationProvider, IDisposable
    {
        /// <summary>
        /// Raised when the configuration of the screen on which the eye tracker is currently tracking has changed (i.e. the resolution has changed).
        /// </summary>
        event EventHandler<TrackedScreenAndDisplayConfigurationEventArgs> TrackedDisplaySettingsChanged;

        /// <summary>
        /// The index of the screen on which the eye tracker tracking position is.
        /// </summary>
        int TrackedScreenIndex { get; }
    }
}
