namespace Tobii.Gaze.Core
{
    using System;

    /// <summary>
    /// Eye tracker interface.
    /// Main entry point for the communication with the eye tracker.
    /// Instances of this interface can only be created using the TobiiGaze.init method.
    /// </summary>
    public interface IEyeTracker : IDisposable
    {
        /// <summary>
        /// The event is raised when an error occurs when receiving gaze data
        /// </summary>
        event EventHandler<EyeTrackerErrorEventArgs> EyeTrackerError;

        /// <summary>
        /// The event is raised when new GazeData is received
        /// </summary>
        event EventHandler<GazeDataEventArgs> GazeData;

        /// <summary>
        /// URL of the eye tracker
        /// </summary>
        Uri Uri { get; }

        /// <summary>
        /// Indicates whether this object is connected to the eye tracker
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Breaks the internal event loop.
        /// </summary>
        void BreakEventLoop();

        /// <summary>
        /// Initiates a connection to the eye tracker.
        /// Blocks until the connection is established.
        /// </summary>
        void Connect();

        /// <summary>
        /// Asynchronously initiates a connection to the eye tracker.
        /// </summary>
        /// <param name="completionStatusCallback">
        /// The callback will be called when the connection is established.
        /// </param>
        void ConnectAsync(CompletionStatusCallback completionStatusCallback);

        /// <summary>
        /// Terminates a connection to the eye tracker.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Asynchronously terminates a connection to the eye tracker.
        /// </summary>
        /// <param name="completionCallback">
        /// The callback will be called when the connection is terminated.
        /// </param>
        void DisconnectAsync(CompletionCallback completionCallback);

        /// <summary>
        /// Fetches device information from the eye tracker.
        /// </summary>
        /// <returns>
        /// The device information object filled with the data.
        /// </returns>
        DeviceInfo GetDeviceInfo();

        /// <summary>
        /// Asynchronously fetches device information from the eye tracker.
        /// </summary>
        /// <param name="deviceInfoCallback">
        /// The callback will be called when the request has completed.
        /// </param>
        void GetDeviceInfoAsync(DeviceInfoCallback deviceInfoCallback);

        /// <summary>
        /// Fetches track box from the eye tracker.
        /// </summary>
        /// <returns>
        /// The track box struct filled with the data.
        /// </returns>
        TrackBox GetTrackBox();

        /// <summary>
        /// Asynchronously fetches track box from the eye tracker.
        /// </summary>
        /// <param name="trackBoxCallback">
        /// The callback will be called when the request has completed.
        /// </param>
        void GetTrackBoxAsync(TrackBoxCallback trackBoxCallback);

        /// <summary>
        /// Asynchronously encapsulated device details.
        /// </summary>
        /// <param name="geometryMountingCallback">
        /// The callback will be called when the request has completed.
        /// </param>
        void GetGeometryMountingAsync(GeometryMountingCallback geometryMountingCallback);

        /// <summary>
        /// Fetches encapsulated device details from the eye tracker.
        /// </summary>
        /// <returns>
        /// The internal geometry mounting object filled with the data.
        /// </returns>
        GeometryMounting GetGeometryMounting();

        /// <summary>
        /// Registers a key provider callback which gets called whenever a new connection is about to
        /// open. The callback function returns the authentication key associated with the realm id.
        /// </summary>
        /// <param name="keyProviderCallback">This callback function should look</param>
        /// <remarks>It is enough to register key provider callback once right after first initialization.
        /// If not registered, there will be no way to send data or retrieve section protected by realm id.
        /// </remarks>
        void RegisterKeyProvider(KeyProviderCallback keyProviderCallback);

        /// <summary>
        /// Runs one cycle of the internal event loop.
        /// </summary>
        /// <remarks>Must be called while connected, otherwise will throw an exception.</remarks>
        void RunEventLoop();

        /// <summary>
        /// Runs the internal event loop until BreakEventLoop() is called.
        /// </summary>
        /// <param name="completionStatusCallback">
        /// The callback will be called when the event loop exits.
        /// </param>
        /// <remarks>Must be called while connected, otherwise will throw an exception.</remarks>
        void RunEventLoopOnInternalThread(CompletionStatusCallback completionStatusCallback);

        /// <summary>
        /// Opens the flow of gaze data.
        /// </summary>
        void StartTracking();

        /// <summary>
        /// Asynchronously opens the flow of gaze data.
        /// </summary>
        /// <param name="completionStatusCallback">
        /// The callback will be called when tracking has started.
        /// </param>
        void StartTrackingAsync(CompletionStatusCallback completionStatusCallback);

        /// <summary>
        /// Closes the flow of gaze data.
        /// </summary>
        void StopTracking();

        /// <summary>
        /// Asynchronously closes the flow of gaze data.
        /// </summary>
        /// <param name="completionStatusCallback">
        /// The callback will be called when tracking has stopped.
        /// </param>
        void StopTrackingAsync(CompletionStatusCallback completionStatusCallback);

        //
        // Calibration
        //

        /// <summary>
        /// Asynchronously begins a calibration process.
        /// </summary>
        /// <param name="completionStatusCallback">
        /// The callback will be called when the calibration has started.
        /// </param>
        void StartCalibrationAsync(CompletionStatusCallback completionStatusCallback);

        /// <summary>
        /// Asynchronously cancels an ongoing calibration process.
        /// </summary>
        /// <param name="completionStatusCallback">
        /// The callback will be called when the calibration has stopped.
        /// </param>
        void StopCalibrationAsync(CompletionStatusCallback completionStatusCallback);

        /// <summary>
        /// Asynchronously adds a calibration point to the calibration currently in progress.
        /// </summary>
        /// <param name="point">
        /// A point with normalized screen coordinates. The screen upper left corner is (0,0)
        /// and the screen bottom right corner is (1,1).
        /// If the calibration point is accepted the actual calibration point is added to the
        /// calibration set currently in progress. The normalized screen coordinate values (0,0) and
        /// (1,1) represents the display area corners on the monitor.
        /// </param>
        /// <param name="completionStatusCallback">
        /// The callback will be called when the calibration point has been added.
        /// </param>
        void AddCalibrationPointAsync(Point2D point, CompletionStatusCallback completionStatusCallback);

        /// <summary>
        /// Asynchronously removes the previously added calibration point from the calibration
        /// currently in progress.
        /// </summary>
        /// <param name="point">
        /// The point with normalized screen coordinates of the calibration point to be removed.
        /// The point should match the point given in <see cref="AddCalibrationPointAsync"/>.
        /// </param>
        /// <param name="completionStatusCallback">
        /// The callback will be called when the calibration point has been removed.
        /// </param>
        void RemoveCalibrationPointAsync(Point2D point, CompletionStatusCallback completionStatusCallback);

        /// <summary>
        /// Asynchronously clears all previously added points from the calibration currently
        /// in progress.
        /// </summary>
        /// <param name="completionStatusCallback">
        /// The callback will be called when the calibration points has been cleared.
        /// </param>
        void ClearCalibrationAsync(CompletionStatusCallback completionStatusCallback);

        /// <summary>
        /// Asynchronously computes the calibration from the added calibration points and sends
        /// it to the tracker.
        /// </summary>
        /// <param name="completionStatusCallback">
        /// The callback will be called when the calibration has been finished.
        /// </param>
        void ComputeAndSetCalibrationAsync(CompletionStatusCallback completionStatusCallback);

        /// <summary>
        /// Asynchronously fetches the calibration from the eye tracker.
        /// </summary>
        /// <param name="calibrationCallback">
        /// The callback will be called when the calibration is retrieved.
        /// </param>
        void GetCalibrationAsync(CalibrationCallback calibrationCallback);

        /// <summary>
        /// Asynchronously sends a calibration to the eye tracker.
        /// </summary>
        /// <param name="calibration">
        /// The calibration to send.
        /// </param>
        /// <param name="completionStatusCallback">
        /// The callback will be called when the calibration has been set.
        /// </param>
        void SetCalibrationAsync(Calibration calibration, CompletionStatusCallback completionStatusCallback);

        /// <summary>
        /// Fetches the calibration from the eye tracker.
        /// </summary>
        /// <returns>
        /// The calibration object filled with the data.
        /// </returns>
        Calibration GetCalibration();

        /// <summary>
        /// Sends a calibration to the eye tracker.
        /// </summary>
        /// <param name="calibration">The calibration to send.</param>
        void SetCalibration(Calibration calibration);

        //
        // Display area
        //

        /// <summary>
        /// Asynchronously gets the display area from the eye tracker.
        /// </summary>
        /// <param name="displayAreaCallback">
        /// The callback will be called when the display area is retrieved.
        /// </param>
        void GetDisplayAreaAsync(DisplayAreaCallback displayAreaCallback);

        /// <summary>
        /// Asynchronously sets the display area in the eye tracker.
        /// </summary>
        /// <param name="displayArea">
        /// The display area to set.
        /// </param>
        /// <param name="completionStatusCallback">
        /// The callback will be called when the display area has been set.
        /// </param>
        void SetDisplayAreaAsync(DisplayArea displayArea, CompletionStatusCallback completionStatusCallback);

        /// <summary>
        /// Fetches the display area from the eye tracker.
        /// </summary>
        /// <returns>
        /// The display area object filled with the data.
        /// </returns>
        DisplayArea GetDisplayArea();

        /// <summary>
        /// Sends a display area to the eye tracker.
        /// </summary>
        /// <param name="displayArea">The display area to send.</param>
        void SetDisplayArea(DisplayArea displayArea);

        /// <summary>
        /// Send a blob of user defined data.
        /// </summary>
        /// <param name="inData">
        /// The input data buffer. May be null if sendSize is zero.
        /// </param>
        /// <param name="outData">
        /// The output data buffer. May be null if receiveSize is zero.
        /// </param>
        void SendCustomCommand(byte[] inData, byte[] outData);

        /// <summary>
        /// Asynchronously send a blob of user defined data.
        /// </summary>
        /// <param name="inData">
        /// The input data buffer. May be null if sendSize is zero.
        /// </param>
        /// <param name="customCommandCallback">
        /// The callback will be called when the data has been sent.
        /// </param>
        void SendCustomCommandAsync(byte[] inData, CustomCommandCallback customCommandCallback);

        /// <summary>
        /// Set option.
        /// </summary>
        /// <param name="opt">The option to set.</param>
        /// <param name="value">The value to set the option to.</param>
        void SetOption(EyeTrackerOption opt, byte[] value);
    }
}
