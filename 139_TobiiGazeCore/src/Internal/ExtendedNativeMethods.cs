/*
 * Declares the blittable and fixed-size structs that cross the native boundary for video, strobe
 * and frame-rate data, and binds the extended entry points of TobiiGazeCore32.dll. Each binding
 * takes the native tracker handle as an IntPtr, and the struct layouts must match the native
 * definitions field for field. Synchronous calls report failure through a ref UInt32 error code.
 * Asynchronous and streaming calls instead take an unmanaged delegate plus an IntPtr user-data
 * value, and the native side invokes that delegate later.
 */
namespace Tobii.Gaze.Core.Internal
{
    using System;
    using System.Runtime.InteropServices;
    using Tobii.Gaze.Core.Internal.DataTypes;

    /// <summary>
    /// Defines custom data types used in extended API methods
    /// </summary>
    internal static class ExtendedDataTypes
    {
        /// <summary>
        /// Notifications sent from the Core SDK to the application. All notications are not supported by
        /// all firmware versions, so check the firmware release notes for supported notifications.
        /// </summary>
        internal enum InternalNotificaton
        {
            Unknown = 0, // Don't use this value!
            CalibrationStarted = 1, // The eye tracker device calibration (from the device control panel) has started.
            CalibrationStopped = 2, // The eye tracker device calibration (from the device control panel) has stopped.
            HeadboxChanged = 3, // The head box has changed, i.e. the user has either started or stopped head tracking.
            DisplayAreaChanged = 4, // The display area has changed, i.e. the user has changed the relation between the display and the eye tracker.
            FrameRateChanged = 5, // The frame rate has changed.
            StrobeStarted = 6, // Strobe is started.
            StrobeStopped = 7, // Strobe is stopped.
        }

        /// <summary>
        /// Region of Interest Strobing
        /// </summary>
        public struct InternalVideoStrobeData
        {
            /// <summary>
            /// Fields marshal in declaration order, the default sequential layout, so reordering or
            /// retyping any of them shifts every later offset the native side writes.
            /// </summary>
            public UInt64 Timestamp;
            public UInt32 BitsPerPixel;
            public UInt32 Width;
            public UInt32 Height;
            /// <summary>
            /// Data is an unmanaged pointer, so the pixels are not copied into managed memory;
            /// reading them needs the sizes next to it.
            /// </summary>
            public IntPtr Data;
            public UInt32 DataSize;
            public UInt32 DataCapacity;
        }

        /// <summary>
        /// Region of Interest Strobing
        /// </summary>
        public struct InternalVideoStrobeDataExtension
        {
            public UInt32 ColumnID;
            /// <summary>
            /// ByValArray makes the marshaler embed exactly 256 bytes (16 * 16) inline, whatever
            /// ActualSize says, so each element occupies 4 + 256 + 4 = 264 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16 * 16)]
            public byte[] Data;
            public UInt32 ActualSize;
        }

        public struct InternalVideoStrobeDataExtensions
        {
            /// <summary>
            /// Holds 32 extensions inline: 32 * 264 = 8448 bytes, plus 4 for ActualSize, which
            /// gives 8452 bytes per callback argument.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public InternalVideoStrobeDataExtension[] Extensions;
            public UInt32 ActualSize;
        }

        public struct InternalFrameRates
        {
            /// <summary>
            /// The array always has 32 float slots (128 bytes) regardless of how many rates the
            /// device reports, and it is followed by ActualSize.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public float[] Rates;
            public UInt32 ActualSize;
        }

        /// <summary>
        /// Same field layout as InternalVideoStrobeData, but declared as a separate type so the two
        /// listener delegates stay distinct.
        /// </summary>
        public struct InternalVideoData
        {
            public UInt64 Timestamp;
            public UInt32 BitsPerPixel;
            public UInt32 Width;
            public UInt32 Height;
            public IntPtr Data;
            public UInt32 DataSize;
            public UInt32 DataCapacity;
        }

        public struct InternalVideoDataExtension
        {
            public UInt32 ColumnID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16 * 16)]
            public byte[] Data;
            public UInt32 ActualSize;
        }

        public struct InternalVideoDataExtensions
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public InternalVideoDataExtension[] Extensions;
            public UInt32 ActualSize;
        }
    }

    /// <summary>
    /// Extends core functionality with stream and other methods.
    /// </summary>
    static class ExtendedNativeMethods
    {
        /// <summary>
        /// Cdecl must match the native export. BestFitMapping = false stops ANSI best-fit character
        /// substitution when strings are marshaled. [In] marshals the key one way only.
        /// </summary>
        [DllImport("TobiiGazeCore32.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern void tobiigaze_authorize(
            IntPtr eyeTracker,
            [In] InternalKey key,
            UInt32 realmId,
            ref UInt32 errorCode);

        /// <summary>
        /// Returns an Int32 rather than a bool, so the caller converts it to a managed flag itself.
        /// </summary>
        [DllImport("TobiiGazeCore32.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern Int32 tobiigaze_is_xconfig_writable(
            IntPtr eyeTracker,
            ref UInt32 errorCode);

        /// <summary>
        /// Takes the flag as an Int32 and has no error-code out parameter, so failures are not
        /// reported here.
        /// </summary>
        [DllImport("TobiiGazeCore32.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern void tobiigaze_enable_timesync(
            IntPtr eyeTracker,
            Int32 enabled);

        /// <summary>
        /// The delegate becomes a native function pointer, so the caller must keep a managed
        /// reference to it for as long as native code may call it; otherwise the garbage collector
        /// can reclaim it.
        /// </summary>
        [DllImport("TobiiGazeCore32.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern void tobiigaze_register_gettime_callback(
            IntPtr eyeTracker,
            InternalGetTimeCallback callback,
            IntPtr userData);

        /// <summary>
        /// Passed by ref, so the fixed 32-slot array is marshaled in and filled values are copied
        /// back out.
        /// </summary>
        [DllImport("TobiiGazeCore32.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern void tobiigaze_get_frame_rates(
            IntPtr eyeTracker,
            ref ExtendedDataTypes.InternalFrameRates internalFrameRates,
            ref UInt32 errorCode);

        [DllImport("TobiiGazeCore32.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern void tobiigaze_get_frame_rate(
            IntPtr eyeTracker,
            ref float frameRate,
            ref UInt32 errorCode);

        [DllImport("TobiiGazeCore32.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern void tobiigaze_set_frame_rate(
            IntPtr eyeTracker,
            float frameRates,
            ref UInt32 errorCode);

        /// <summary>
        /// The InternalAsyncCallback receives only an error code and the same user_data passed
        /// here.
        /// </summary>
        [DllImport("TobiiGazeCore32.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern void tobiigaze_dump_images_async(
            IntPtr eye_tracker,
            UInt32 count,
            UInt32 frequency,
            InternalAsyncCallback callback,
            IntPtr user_data);

        /// <summary>
        /// include_images is a UInt32 rather than a bool, so the caller must supply 0 or 1 itself.
        /// </summary>
        [DllImport("TobiiGazeCore32.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern void tobiigaze_get_diagnostic_report_async(
            IntPtr eye_tracker,
            UInt32 include_images,
            InternalGetDiagnosticsReportCallback callback,
            IntPtr user_data);

        /// <summary>
        /// The argument order (handle, listener, errorCode, userData) must match the native
        /// signature, where errorCode comes before userData.
        /// </summary>
        [DllImport("TobiiGazeCore32.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern void tobiigaze_start_video_stream(
            IntPtr eyeTracker,
            InternalVideoListener videoCallback,
            ref UInt32 errorCode,
            IntPtr userData);

        [DllImport("TobiiGazeCore32.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern void tobiigaze_stop_video_stream(
            IntPtr eyeTracker,
            ref UInt32 errorCode);

        /// <summary>
        /// Uses the strobe listener and strobe structs rather than the plain video ones, although
        /// the layouts are identical.
        /// </summary>
        [DllImport("TobiiGazeCore32.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern void tobiigaze_start_video_strobe_stream(
            IntPtr eyeTracker,
            InternalVideoStrobeListener videoCallback,
            ref UInt32 errorCode,
            IntPtr userData);

        [DllImport("TobiiGazeCore32.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern void tobiigaze_stop_video_strobe_stream(
            IntPtr eyeTracker,
            ref UInt32 errorCode);

        [DllImport("TobiiGazeCore32.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern void tobiigaze_register_notification_callback(
            IntPtr eyeTracker,
            InternalNotificationCallback callback,
            IntPtr userData);

        /// <summary>
        /// Results come back through the callback as a raw pointer and size, not through a return
        /// value.
        /// </summary>
        [DllImport("TobiiGazeCore32.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern void tobiigaze_get_service_channel_data(
            IntPtr eyeTracker,
            UInt32 command,
            InternalServiceChannelDataCallback callback,
            IntPtr userData);

        [DllImport("TobiiGazeCore32.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern void tobiigaze_get_device_state(
            IntPtr eyeTracker,
            InternalDeviceStateCallback callback,
            IntPtr userData);

        /// <summary>
        /// Takes one 264-byte extension by ref and returns the point struct by value; failures come
        /// back through errorCode.
        /// </summary>
        [DllImport("TobiiGazeCore32.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern InternalPoint2D tobiigaze_gaze_data_extension_to_point_2d(
            ref ExtendedDataTypes.InternalVideoDataExtension videoDataExtension,
            ref UInt32 errorCode);

        [DllImport("TobiiGazeCore32.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern InternalPoint3D tobiigaze_gaze_data_extension_to_point_3d(
            ref ExtendedDataTypes.InternalVideoDataExtension videoDataExtension,
            ref UInt32 errorCode);
    }
}
