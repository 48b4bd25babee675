namespace Tobii.Gaze.Core.Internal
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ROI Strobing support callback
    /// </summary>
    /// <param name="videoData"></param>
    /// <param name="videoDataExtensions"></param>
    /// <param name="userData"></param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void InternalVideoStrobeListener(
        ref ExtendedDataTypes.InternalVideoStrobeData videoData,
        ref ExtendedDataTypes.InternalVideoStrobeDataExtensions videoDataExtensions,
        IntPtr userData);

    /// <summary>
    /// Video data callback
    /// </summary>
    /// <param name="videoData"></param>
    /// <param name="videoDataExtensions"></param>
    /// <param name="userData"></param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void InternalVideoListener(
        ref ExtendedDataTypes.InternalVideoData videoData,
        ref ExtendedDataTypes.InternalVideoDataExtensions videoDataExtensions,
        IntPtr userData);

    /// <summary>
    /// Device state changed callback
    /// </summary>
    /// <param name="state"></param>
    /// <param name="errorCode"></param>
    /// <param name="userData"></param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void InternalDeviceStateCallback(
        UInt32 state,
        UInt32 errorCode,
        IntPtr userData);

    /// <summary>
    /// Diagnostics report callback
    /// </summary>
    /// <param name="blob"></param>
    /// <param name="errorCode"></param>
    /// <param name="userData"></param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void InternalGetDiagnosticsReportCallback(
        ref DataTypes.InternalBlob blob,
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
    /// General notification callback
    /// </summary>
    /// <param name="notification">Notification identifier</param>
    /// <param name="userData">User data that was passed down from the API method.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void InternalNotificationCallback(
        UInt32 notification,
        IntPtr userData);

    /// <summary>
    /// Administrator data available callback
    /// </summary>
    /// <param name="command"></param>
    /// <param name="data"></param>
    /// <param name="size"></param>
    /// <param name="userData"></param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void InternalServiceChannelDataCallback(
        UInt32 command,
        IntPtr data,
        UInt32 size,
        IntPtr userData);
}
