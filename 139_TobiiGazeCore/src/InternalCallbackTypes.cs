namespace Tobii.Gaze.Core
{
    using System;
    using System.Runtime.InteropServices;
    using Internal.DataTypes;

    /// <summary>
    /// Async function callback
    /// </summary>
    /// <param name="errorCode">Error detail</param>
    /// <param name="userData">User data that was passed down from the API method.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void InternalAsyncCallback(
        UInt32 errorCode,
        IntPtr userData);

    /// <summary>
    /// Async function callback with no result/error, simple notification only
    /// </summary>
    /// <param name="userData">User data that was passed down from the API method.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void InternalAsyncBasicCallback(
        IntPtr userData);

    /// <summary>
    /// Async calibration callback
    /// </summary>
    /// <param name="calibration">Resulting calibration</param>
    /// <param name="errorCode">Error detail</param>
    /// <param name="userData">User data that was passed down from the API method.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void InternalAsyncCalibrationCallback(
        IntPtr calibration,
        UInt32 errorCode,
        IntPtr userData);

    /// <summary>
    /// Async custom command callback
    /// </summary>
    /// <param name="customCommand">Blob of data to send or receive</param>
    /// <param name="errorCode">Error detail</param>
    /// <param name="userData">User data that was passed down from the API method.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void InternalAsyncCustomCommandCallback(
        ref InternalBlob customCommand,
        UInt32 errorCode,
        IntPtr userData);

    /// <summary>
    /// Async device info callback
    /// </summary>
    /// <param name="deviceInfo">Resulting device info</param>
    /// <param name="errorCode">Error detail</param>
    /// <param name="userData">User data that was passed down from the API method.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void InternalAsyncDeviceInfoCallback(
        ref InternalDeviceInfo deviceInfo, 
        UInt32 errorCode,
        IntPtr userData);

    /// <summary>
    /// Async display area callback
    /// </summary>
    /// <param name="internalDisplayArea">Resulting display area</param>
    /// <param name="errorCode">Error detail</param>
    /// <param name="userData">User data that was passed down from the API method.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void InternalAsyncDisplayAreaCallback(
        ref InternalDisplayArea internalDisplayArea,
        UInt32 errorCode,
        IntPtr userData);

    /// <summary>
    /// Async geometry mounting callback
    /// </summary>
    /// <param name="internalGeometryMounting">Resulting internal geometry mounting object</param>
    /// <param name="errorCode">Error detail</param>
    /// <param name="userData">User data that was passed down from the API method.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void InternalAsyncGeometryMountingCallback(
        ref InternalGeometryMounting internalGeometryMounting,
        UInt32 errorCode,
        IntPtr userData);

    /// <summary>
    /// Async track box callback
    /// </summary>
    /// <param name="internalTrackBox">Resulting internal track box object</param>
    /// <param name="errorCode">Error detail</param>
    /// <param name="userData">User data that was passed down from the API method.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void InternalAsyncTrackBoxCallback(
        ref InternalTrackBox internalTrackBox,
        UInt32 errorCode,
        IntPtr userData);

    /// <summary>
    /// Manage client profile callback
    /// </summary>
    /// <param name="name">Name of single user profile</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void InternalEnumerateUserProfilesCallback(
        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.Gaze.Core.Internal.Utf8Marshaler")] string name);

    /// <summary>
    /// Gaze data callback
    /// </summary>
    /// <param name="gazeData">Resulting gaze data</param>
    /// <param name="gazeDataExtensions">Resulting gaze data extensions</param>
    /// <param name="userData">User data that was passed down from the API method.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void InternalGazeListener(
        ref InternalGazeData gazeData,
        ref InternalGazeDataExtensions gazeDataExtensions,
        IntPtr userData);

    /// <summary>
    /// Async diagnostics report callback
    /// </summary>
    /// <param name="blob">Resulting diagnostics report data blob</param>
    /// <param name="errorCode">Error detail</param>
    /// <param name="userData">User data that was passed down from the API method.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void InternalGetDiagnosticsReportCallback(
        ref InternalBlob blob,
        UInt32 errorCode,
        IntPtr userData);

    /// <summary>
    /// Get time callback
    /// </summary>
    /// <param name="timeUs">Host local time in microseconds</param>
    /// <param name="userData">User data that was passed down from the API method.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void InternalGetTimeCallback(
        out UInt64 timeUs,
        IntPtr userData);

    /// <summary>
    /// Key prover callback
    /// </summary>
    /// <param name="realmId">Unique realm identifier for the key</param>
    /// <param name="key">Pointer to key to be filled</param>
    /// <param name="userData">User data that was passed down from the API method.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void InternalKeyProviderCallback(
        Int32 realmId,
        IntPtr key,
        IntPtr userData);

    /// <summary>
    /// General notification callback
    /// </summary>
    /// <param name="notification">Notification identifier</param>
    /// <param name="userData">User data that was passed down from the API method.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void InternalNotificationCallback(
        UInt32 notification,
        IntPtr userData);

    /// <summary>
    /// Settings changed callback
    /// </summary>
    /// <param name="settingsType">Type identifier declaring the type of changed settings</param>
    /// <param name="errorCode">Error detail</param>
    /// <param name="userData">User data that was passed down from the API method.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void InternalSettingsChangedCallback(
        UInt32 settingsType,
        UInt32 errorCode,
        IntPtr userData);
}
