namespace Tobii.Gaze.Core.Internal
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The DeviceStateCallback delegate represents the callback used to retrieve the device state.
    /// </summary>
    /// <param name="state">The device state</param>
    /// <param name="error">An error code indicating whether the retrieval was a success</param>
    public delegate void DeviceStateCallback(int state, int error);

    /// <summary>
    /// The GetTimeCallback delegate is used for registering a time provider.
    /// </summary>
    public delegate long GetTimeCallback();

    /// <summary>
    /// Eye tracker interface.
    /// Main entry point for the communication with the eye tracker.
    /// Instances of this interface can only be created using the TobiiGaze.init method.
    /// </summary>
    public interface IExtendedEyeTracker : IEyeTracker
    {
        /// <summary>
        /// The event is raised when new VideoData is received
        /// </summary>
        event EventHandler<VideoDataEventArgs> VideoData;

        /// <summary>
        /// Asynchronously request the eye tracker to dump a number of images to a file.
        /// </summary>
        /// <param name="count"></param>
        /// <param name="frequency"></param>
        /// <param name="completionStatusCallback"></param>
        void DumpImagesAsync(int count, int frequency, CompletionStatusCallback completionStatusCallback);

        /// <summary>
        /// Asynchronously get a diagnostics report from the eye tracker.
        /// </summary>
        /// <param name="includeImages"></param>
        /// <param name="getDiagnosticsReportCallback"></param>
        void GetDiagnosticsReportAsync(bool includeImages, GetDiagnosticsReportCallback getDiagnosticsReportCallback);

        /// <summary>
        /// Authorize the connection for the defined profile.
        /// </summary>
        /// <param name="key">Authentication key pre-defined in Tobii EyeX Engine Server</param>
        /// <param name="realmId"></param>
        void Authorize(string key, int realmId);

        /// <summary>
        /// Returns true if client connection to the eye tracker is established
        /// using data_collection_role.
        /// </summary>
        /// <returns></returns>
        bool IsXConfigWritable();

        /// <summary>
        /// Enable or disable time synchronization feature.
        /// </summary>
        /// <param name="enabled"></param>
        void EnableTimeSync(bool enabled);

        /// <summary>
        /// Registers a time provider, for example in a multi-PC environment, where a server process is controlling one or more
        /// clients which run the Tobii Core SDK.
        /// </summary>
        /// <param name="getTimeCallback"></param>
        void RegisterGetTimeCallback(GetTimeCallback getTimeCallback);

        /// <summary>
        /// Registers a callback that will be called whenever a notification is received.
        /// </summary>
        /// <param name="callback"></param>
        void RegisterNotificationCallback(NotificationCallback callback);

        /// <summary>
        /// Get administrator data, like hour of use, etc.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="callback"></param>
        void GetServiceChannelData(int command, ServiceChannelDataCallback callback);

        /// <summary>
        /// Get device state, calibrated or not connected.
        /// </summary>
        /// <param name="callback"></param>
        void GetDeviceState(DeviceStateCallback callback);

        /// <summary>
        /// Get the frame rates supported by the device.
        /// </summary>
        /// <returns></returns>
        IEnumerable<float> GetFrameRates();

        /// <summary>
        /// Get the current frame rate of the device.
        /// </summary>
        /// <returns></returns>
        float GetFrameRate();

        /// <summary>
        /// Sets the frame rate. This method available only when data_collection_role is set through authorize call.
        /// Frame rate must be 30, 60 or 90.
        /// </summary>
        /// <param name="frameRate"></param>
        void SetFrameRate(float frameRate);

        /// <summary>
        /// Start video stream.
        /// </summary>
        void StartVideoStream();

        /// <summary>
        /// Stop video stream.
        /// </summary>
        void StopVideoStream();

        /// <summary>
        /// Provides the possibility to convert gaze data extension to 2D point. The produced point will
        /// be translated according to current display area.
        /// </summary>
        /// <param name="videoDataExtension"></param>
        /// <returns></returns>
        Point2D GazeDataExtensionToPoint2D(VideoDataExtension videoDataExtension);

        /// <summary>
        /// Provides the possibility to convert gaze data extension to 3D point. The produced point will
        /// be translated according to current display area.
        /// </summary>
        /// <param name="videoDataExtension"></param>
        /// <returns></returns>
        Point3D GazeDataExtensionToPoint3D(VideoDataExtension videoDataExtension);
    }
}
