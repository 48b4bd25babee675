namespace Tobii.EyeX.EyeTracking
{
    using System;

    /// <summary>
    /// Represents a class that manages the lifecycle of an <see cref="IEyeTrackingHost"/> instance.
    /// </summary>
    public interface IEyeTrackingHostManager : IDisposable
    {
        /// <summary>
        /// The current <see cref="IEyeTrackingHost"/> instance being used to control the eye tracker,
        /// that is running and controlling the eye tracker and streaming its captured gaze data.
        /// </summary>
        IEyeTrackingHost CurrentActiveHost { get; }

        /// <summary>
        /// Resets the current set of detected eye tracking devices, causing the host manager to detect them again.
        /// </summary>
        void ResetDeviceSet();

        /// <summary>
        /// Event fired when the underlying eye tracking host has been unexpectedly stopped (e.g. the USB cable was unplugged),
        /// which requires a new active eye tracking host to be looked for and instantiated.
        /// </summary>
        event EventHandler<EyeTrackingHostChangedEventArgs> HostChanged;
    }
}
