namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// Represents a factory for creating instances of <see cref="IEyeTrackingHost"/>.
    /// </summary>
    public interface IHostFactory
    {
        /// <summary>
        /// Create a new <see cref="IEyeTrackingHost"/> for a tracker component.
        /// </summary>
        IEyeTrackingHost CreateTrackerComponentHost();

        /// <summary>
        /// Create a new <see cref="IEyeTrackingHost"/> for a head mounted eye tracker.
        /// </summary>
        IEyeTrackingHost CreateHeadMountedHost();
    }
}
