namespace Tobii.EyeX.EyeTracking
{
    using System;

    using Config;

    using Tobii.Tech.NETCommon.Mathematics;

    using StateComponents;

    /// <summary>
    /// Represent a class that manages the lifecycle of an eye tracker,
    /// exposes the supported calls, and abstracts the specific class that derives it.
    /// </summary>
    public interface IEyeTrackerController
    {
        /// <summary>
        /// Receives the three data handlers for gaze, raw presence and head pose. Tracker can be
        /// used only after this call has been made.
        /// </summary>
        void Configure(EventHandler<EyeDataEventArgs> gazeDataReceiver, EventHandler<RawPresenceDataEventArgs> rawPresenceDataReceiver, EventHandler<HeadDataEventArgs> headPoseDataReceiver);

        void Dispose();

        /// <summary>
        /// Exposes configurable eye tracker instance. It is available after call to <see cref="Configure"/>.
        /// </summary>
        /// <returns>Configurable eye tracker instance gotten from eye tracker factory, this instance is configured automatically, you don't have to configure it by yourself.</returns>
        IConfigurableEyeTracker Tracker { get; }

        /// <summary>
        /// Selects which eyes are tracked on the configured tracker.
        /// </summary>
        void SetTrackedEyes(TrackedEyes trackedEyes);

        /// <summary>
        /// Starts path needed to convert tracker co-ordinates to screen co-ordinates.
        /// </summary>
        /// <param name="displayArea">Bounding box of tracked screen.</param>
        void CalculateTransformationMatrix(Parallelogram3 displayArea);

        /// <summary>
        /// Runs the tracker's event loop on a separate thread. Errors from the loop are raised
        /// through EventLoopError.
        /// </summary>
        void RunEventLoopThread();

        event EventHandler<TrackerErrorEventArgs> EventLoopError;

        event EventHandler<NotificationEventArgs> NotificationReceived;

        event EventHandler<string> DisplayIdReceived;
    }
}
