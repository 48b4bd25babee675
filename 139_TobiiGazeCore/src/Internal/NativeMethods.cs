/*
 * Declares the managed entry points into the native gaze library, two public callback delegate
 * types and a notification enum. Every native function is bound through P/Invoke to one DLL with
 * the C calling convention. Most functions take the handle returned by tobiigaze_create as their
 * first argument. Synchronous variants report failure through a ref uint error code, while
 * asynchronous variants take a callback plus an opaque userData pointer and return nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace Tobii.Gaze.Core.Internal
{
	/// <summary>
	/// Each member has an explicit number, so its integer value stays fixed even if members are
	/// reordered; Unknown = 0 is also what default(Notification) yields.
	/// </summary>
	public enum Notification {
		Unknown = 0,
		CalibrationStarted = 1,
		CalibrationStopped = 2,
		HeadboxChanged = 3,
		DisplayAreaChanged = 4,
		FrameRateChanged = 5,
		StrobeStarted = 6,
		StrobeStopped = 7,
	};

	/// <summary>
	/// Public callback shape taking one Notification value; nothing in this class marshals it to
	/// native code.
	/// </summary>
	public delegate void NotificationCallback(Notification notification);

	/// <summary>
	/// The byte array and the separate size are both passed, so a handler should not assume the
	/// array length alone gives the amount of valid data.
	/// </summary>
	public delegate void ServiceChannelDataCallback(int command, byte[] data, int size);


	/// <summary>
	/// Every declaration here depends on the field order and sizes of the structs in DataTypes
	/// matching the native layout, because P/Invoke copies them by position.
	/// </summary>
	internal static class NativeMethods
	{
		/// <summary>
		/// Every DllImport below resolves against this one file name, so changing it retargets all
		/// entry points at once.
		/// </summary>
		public const string DllName = "TobiiGazeCore32.dll";

		/// <summary>
		/// The url string is converted by the custom marshaler named in MarshalType; the runtime
		/// looks that type up by its full name at call time, so renaming or moving Utf8Marshaler
		/// without updating the string breaks this call.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern IntPtr tobiigaze_create(
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.Gaze.Core.Internal.Utf8Marshaler")] String url,
			ref uint errorCode);

		/// <summary>
		/// Returns a plain int rather than a marshaled bool, so callers interpret the value
		/// themselves.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern int tobiigaze_is_connected(IntPtr eyeTracker);

		/// <summary>
		/// Counterpart of tobiigaze_create; the handle must not be passed to any other function
		/// afterwards.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_destroy(IntPtr eyeTracker);

		/// <summary>
		/// Any delegate handed to native code must stay referenced on the managed side for as long
		/// as the library may invoke it, since marshaling a delegate does not keep it from being
		/// garbage collected.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_register_error_callback(IntPtr eyeTracker, InternalAsyncCallback callback, IntPtr userData);

		/// <summary>
		/// Returns a raw pointer rather than a string, so the caller converts it; the same holds
		/// for tobiigaze_get_url and tobiigaze_get_error_message.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern IntPtr tobiigaze_get_version();

		/// <summary>
		/// Uses the same UTF-8 custom marshaler as tobiigaze_create for the file name.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_set_logging(
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Tobii.Gaze.Core.Internal.Utf8Marshaler")] String fileName,
			LogLevel logLevel,
			ref uint errorCode);

		/// <summary>
		/// Asynchronous form of tobiigaze_connect: the outcome arrives through the callback instead
		/// of an error code.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_connect_async(IntPtr eyeTracker, InternalAsyncCallback callback, IntPtr userData);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_connect(IntPtr eyeTracker, ref uint errorCode);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern IntPtr tobiigaze_get_url(IntPtr eyeTracker, ref uint errorCode);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_disconnect_async(IntPtr eyeTracker, InternalAsyncBasicCallback callback, IntPtr userData);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_disconnect(IntPtr eyeTracker);

		/// <summary>
		/// Takes an error code, while the internal-thread variant below reports through a callback
		/// instead.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_run_event_loop(IntPtr eyeTracker, ref uint errorCode);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_run_event_loop_on_internal_thread(IntPtr eyeTracker, InternalAsyncCallback callback, IntPtr userData);

		/// <summary>
		/// Takes no error code, so it gives the caller no failure result.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_break_event_loop(IntPtr eyeTracker);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_start_tracking_async(IntPtr eyeTracker, InternalAsyncCallback callback,
			InternalGazeListener gazeCallback, IntPtr userData);

		/// <summary>
		/// Unlike the asynchronous form, errorCode comes before userData here; arguments are passed
		/// by position, so this order must match the native signature exactly.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_start_tracking(IntPtr eyeTracker, InternalGazeListener gazeCallback, ref uint errorCode, IntPtr userData);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_stop_tracking_async(IntPtr eyeTracker, InternalAsyncCallback callback, IntPtr userData);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_stop_tracking(IntPtr eyeTracker, ref uint errorCode);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_get_device_info_async(IntPtr eyeTracker, InternalAsyncDeviceInfoCallback callback, IntPtr userData);

		/// <summary>
		/// The struct is passed by ref so the native side can fill it in; the same pattern holds
		/// for the track box and geometry mounting getters.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_get_device_info(IntPtr eyeTracker, ref DataTypes.InternalDeviceInfo deviceInfo, ref uint errorCode);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_get_track_box_async(IntPtr eyeTracker, InternalAsyncTrackBoxCallback callback, IntPtr userData);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_get_track_box(IntPtr eyeTracker, ref DataTypes.InternalTrackBox internalTrackBox, ref uint errorCode);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_get_geometry_mounting_async(IntPtr eyeTracker, InternalAsyncGeometryMountingCallback callback, IntPtr userData);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_get_geometry_mounting(IntPtr eyeTracker, ref DataTypes.InternalGeometryMounting internalGeometryMounting, ref uint errorCode);

		/// <summary>
		/// Like tobiigaze_start_tracking, this places errorCode before userData.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_register_key_provider(IntPtr eyeTracker, InternalKeyProviderCallback callback, ref uint errorCode, IntPtr userData);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern IntPtr tobiigaze_get_error_message(uint errorCode);

		/// <summary>
		/// inData is marked [In], so it is only copied to native code, while outData is a plain ref
		/// that the native side may write back into.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern IntPtr tobiigaze_send_custom_command(IntPtr eyeTracker,
			[In] ref DataTypes.InternalBlob inData, ref DataTypes.InternalBlob outData, ref uint errorCode);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern IntPtr tobiigaze_send_custom_command_async(IntPtr eyeTracker,
			[In] ref DataTypes.InternalBlob inData, InternalAsyncCustomCommandCallback callback, IntPtr userData);

		/// <summary>
		/// The option value is passed as a reference to a pointer-sized value, so non-pointer
		/// options must be packed into an IntPtr by the caller.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern IntPtr tobiigaze_set_option(IntPtr eyeTracker, uint option, [In] ref IntPtr value, ref uint errorCode);
		#region Calibration

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_calibration_start_async(IntPtr eyeTracker, InternalAsyncCallback callback, IntPtr userData);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_calibration_stop_async(IntPtr eyeTracker, InternalAsyncCallback callback, IntPtr userData);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_calibration_add_point_async(IntPtr eyeTracker, [In] ref DataTypes.InternalPoint2D point, InternalAsyncCallback callback,
			IntPtr userData);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_calibration_remove_point_async(IntPtr eyeTracker, [In] ref DataTypes.InternalPoint2D point, InternalAsyncCallback callback,
			IntPtr userData);

		/// <summary>
		/// Despite lacking the _async suffix, this reports its result through a callback and
		/// userData like the other asynchronous calls.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_calibration_clear(IntPtr eyeTracker, InternalAsyncCallback callback, IntPtr userData);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_calibration_compute_and_set_async(IntPtr eyeTracker, InternalAsyncCallback callback, IntPtr userData);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_get_calibration_async(IntPtr eyeTracker, InternalAsyncCalibrationCallback callback, IntPtr userData);


		/// <summary>
		/// The calibration argument is a raw pointer to memory the caller allocates and frees; the
		/// synchronous get and set below use the same convention.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_set_calibration_async(IntPtr eyeTracker, IntPtr calibration, InternalAsyncCallback callback, IntPtr userData);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_get_calibration(IntPtr eyeTracker, IntPtr calibration, ref uint errorCode);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_set_calibration(IntPtr eyeTracker, IntPtr calibration, ref uint errorCode);

		/// <summary>
		/// Caller-allocated array: plotItemsCap should equal the array length so native code never
		/// writes past it, and [In, Out] copies the elements back. For example, a 64-element array
		/// with cap 64 that yields 20 items sets plotItemsSize to 20, and only the first 20 entries
		/// are meaningful.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_get_calibration_point_data_items(IntPtr calibration, [In, Out] DataTypes.InternalCalibrationPointData[] pointDataItems, uint plotItemsCap, ref uint plotItemsSize, ref uint errorCode);

		#endregion

		#region Display area

		/// <summary>
		/// Display area calls come in asynchronous and synchronous pairs; the synchronous setter
		/// takes the struct as [In] only.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_get_display_area_async(IntPtr eyeTracker, InternalAsyncDisplayAreaCallback callback, IntPtr userData);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_set_display_area_async(IntPtr eyeTracker, [In] ref DataTypes.InternalDisplayArea displayArea, InternalAsyncCallback callback,
			IntPtr userData);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_get_display_area(IntPtr eyeTracker, ref DataTypes.InternalDisplayArea internalDisplayArea, ref uint errorCode);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_set_display_area(IntPtr eyeTracker, [In] ref DataTypes.InternalDisplayArea internalDisplayArea, ref uint errorCode);
		#endregion

		/// <summary>
		/// Uses the same capacity and size pattern as the calibration point data: pass the array
		/// length as deviceInfoCapacity and read deviceInfosSize for the number of filled entries.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_list_usb_eye_trackers([In, Out] DataTypes.InternalUsbDeviceInfo[] deviceInfos, uint deviceInfoCapacity, ref uint deviceInfosSize, ref uint errorCode);

		/// <summary>
		/// The url is a caller-owned unmanaged buffer of urlSize bytes, not a managed string, so
		/// the caller allocates it, decodes it after the call and releases it.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_get_connected_eye_tracker(IntPtr url, uint urlSize, ref uint errorCode);

		/// <summary>
		/// Takes a caller-owned buffer of bufferSize bytes, as in the single-tracker variant above,
		/// and the caller parses its contents after the call.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void tobiigaze_get_connected_eye_trackers(IntPtr buffer, uint bufferSize, ref uint errorCode);
    }
}
