namespace Tobii.Gaze.Core
{
    /// <summary>
    /// The CalibrationCallback delegate represents the callback used by async functions that retrieve calibrations.
    /// It is normally invoked on an arbitrary thread.
    /// </summary>
    /// <param name="calibration">The retrieved calibration</param>
    /// <param name="errorCode">An error code indicating whether the retrieval was a success</param>
    public delegate void CalibrationCallback(Calibration calibration, ErrorCode errorCode);

    /// <summary>
    ///  The CompletionCallback delegate represents the callback used by async functions that do not return values
    /// </summary>
    public delegate void CompletionCallback();

    /// <summary>
    ///  The CompletionStatusCallback delegate represents the callback used by async functions that do not return values
    /// </summary>
    /// <param name="errorCode">An error code indicating whether the result </param>
    public delegate void CompletionStatusCallback(ErrorCode errorCode);

    /// <summary>
    /// The CustomCommandCallback delegate represents the callback used by the async send custom command method.
    /// It is normally invoked on an arbitrary thread.
    /// </summary>
    /// <param name="data">The retrieved data</param>
    /// <param name="errorCode">An error code indicating whether the retrieval was a success</param>
    public delegate void CustomCommandCallback(byte[] data, ErrorCode errorCode);

    /// <summary>
    /// The DeviceInfoCallback delegate represents the callback used by async functions that retrieve device info. It is normally invoked on an arbitrary thread.
    /// </summary>
    /// <param name="deviceInfo">The retrieved device info</param>
    /// <param name="errorCode">An error code indicating whether the retrieval was a success</param>
    public delegate void DeviceInfoCallback(DeviceInfo deviceInfo, ErrorCode errorCode);

    /// <summary>
    /// The DisplayAreaCallback delegate represents the callback used by async functions that retrieve OS display area. It is normally invoked on an arbitrary thread.
    /// </summary>
    /// <param name="displayArea">The retrieved display area</param>
    /// <param name="errorCode">An error code indicating whether the retrieval was a success</param>
    public delegate void DisplayAreaCallback(DisplayArea displayArea, ErrorCode errorCode);

    /// <summary>
    /// The GeometryMountingCallback delegate represents the callback used by async functions that retrieve encapsulated device details. It is normally invoked on an arbitrary thread.
    /// </summary>
    /// <param name="geometryMounting">The retrieved encapsulated device details</param>
    /// <param name="errorCode">An error code indicating whether the retrieval was a success</param>
    public delegate void GeometryMountingCallback(GeometryMounting geometryMounting, ErrorCode errorCode);

    /// <summary>
    /// The GetDiagnosticsReportCallback delegate represents the callback used by async functions that retrieve device diagnostics. It is normally invoked on an arbitrary thread.
    /// </summary>
    /// <param name="blob">The retrieved device diagnostics</param>
    /// <param name="errorCode">An error code indicating whether the retrieval was a success</param>
    public delegate void GetDiagnosticsReportCallback(byte[] blob, ErrorCode errorCode);

    /// <summary>
    /// The GetTimeCallback delegate is used for registering a time provider, for example in a multi-PC environment, where a
    /// server process is controlling one or more clients which run the Tobii Core SDK.
    /// </summary>
    public delegate long GetTimeCallback();

    /// <summary>
    /// The KeyProviderCallback delegate is invoked whenever a client opens a session with a Tobii Eye Tracker,
    /// using an authentication key. The Core SDK makes this call to discover the correct key corresponding to
    /// the realmId supplied by the client.
    /// </summary>
    /// <param name="realmId">The realm identifier provided by the client.</param>
    /// <returns>The key associated with the specified realmId.</returns>
    public delegate string KeyProviderCallback(int realmId);

    /// <summary>
    /// The SettingsChangedCallback delegate represents the callback functions used by async functions that set settings. It is normally invoked on an arbitrary thread.
    /// </summary>
    /// <param name="settingsType">An integral value indicating the type of setting that succeeded or failed</param>
    /// <param name="errorCode">An error code indicating whether the retrieval was a success</param>
    public delegate void SettingsChangedCallback(SettingsType settingsType, ErrorCode errorCode);

    /// <summary>
    /// The TrackBoxCallback delegate represents the callback used by async functions that retrieve TrackBox. It is normally invoked on an arbitrary thread.
    /// </summary>
    /// <param name="trackBox">The retrieved track box</param>
    /// <param name="errorCode">An error code indicating whether the retrieval was a success</param>
    public delegate void TrackBoxCallback(TrackBox trackBox, ErrorCode errorCode);
}
