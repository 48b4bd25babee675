/*
 * Extends EyeTracker with device-level calls that go straight to ExtendedNativeMethods on the
 * tracker's Handle: authorization, frame-rate control, image dumps, diagnostics, time sync, video
 * streams and several callback registrations. Most synchronous calls pass a ref error code and
 * throw through ThrowOnError when it is not Ok. One-shot asynchronous calls wrap the user's
 * callback in a wrapper built with CallbacksInProgress. Long-lived registrations instead keep
 * their wrapper in a field, replaced on each call and cleared on null. Both video streams feed the
 * same VideoData event through delegates created once in the constructor.
 */
using System;
using System.Collections.Generic;
using Tobii.Gaze.Core.Internal.DataTypes;
using static Tobii.Gaze.Core.Internal.ExtendedDataTypes;

namespace Tobii.Gaze.Core.Internal
{
    /// <summary>
    ///   Internal implementation.
    /// </summary>
    public class ExtendedEyeTracker : EyeTracker, IExtendedEyeTracker
    {
        /// <summary>
        /// Holds the wrapper whose delegate the native side calls for the time; keeping it in a
        /// field keeps that delegate reachable while it is registered.
        /// </summary>
        private GetTimeWrapper _getTimeWrapper;

        private DeviceStateCallbackWrapper _deviceStateCallbackWrapper;
        private ServiceChannelDataCallbackWrapper _serviceChannelDataCallbackWrapper;
        private event EventHandler<VideoDataEventArgs> VideoDataEvent;
        /// <summary>
        /// Created once and kept for the object's life, so the delegate given to the native stream
        /// stays reachable while frames still arrive.
        /// </summary>
        private readonly InternalVideoListener _videoStreamListenerCallback;

        private readonly InternalVideoStrobeListener _videoStrobeStreamListenerCallback;
        private NotificationWrapper _notificationWrapper;

        public ExtendedEyeTracker(Uri uri)
            : base(uri)
        {
            // These method-group conversions produce the two delegates that every Start call
            // reuses.
            _videoStreamListenerCallback = OnVideoStreamData;
            _videoStrobeStreamListenerCallback = OnVideoStrobeStreamData;
        }

        public event EventHandler<VideoDataEventArgs> VideoData
        {
            // The public event forwards to the private VideoDataEvent, which both stream handlers
            // raise.
            add { VideoDataEvent += value; }

            remove { VideoDataEvent -= value; }
        }

        public void Authorize(string key, int realmId)
        {
            uint code = 0;
            // The key is copied one character per byte into a fixed 32-byte buffer. A shorter key
            // leaves the remaining bytes zero, a key longer than 32 characters throws
            // IndexOutOfRangeException, and a character above 255 makes Convert.ToByte throw
            // OverflowException.
            var internalKey = new byte[32];
            var index = 0;
            foreach (var c in key)
            {
                internalKey[index] = Convert.ToByte(c);
                ++index;
            }
            var internalAuthorizationKey = new InternalKey {Key = internalKey};
            ExtendedNativeMethods.tobiigaze_authorize(Handle, internalAuthorizationKey, (uint) realmId, ref code);
            ThrowOnError(ErrorMessage.ConvertToErrorCode(code));
        }

        public bool IsXConfigWritable()
        {
            uint code = 0;
            // The error is checked before the result is used, and any nonzero result maps to true.
            var result = ExtendedNativeMethods.tobiigaze_is_xconfig_writable(Handle, ref code);
            ThrowOnError(ErrorMessage.ConvertToErrorCode(code));
            if (result == 0)
                return false;
            return true;
        }

        public void EnableTimeSync(bool enabled)
        {
            var enabledValue = 0;
            if (enabled)
                enabledValue = 1;
            // No error code is passed, so nothing is checked or thrown here.
            ExtendedNativeMethods.tobiigaze_enable_timesync(Handle, enabledValue);
        }

        public void RegisterGetTimeCallback(GetTimeCallback getTimeCallback)
        {
            // A non-null callback gets a fresh wrapper, stored in the field before registering. A
            // null callback first unregisters on the native side and only then drops the wrapper,
            // so the old delegate stays reachable until the native side stops holding it.
            if (getTimeCallback != null)
            {
                _getTimeWrapper = new GetTimeWrapper(getTimeCallback);
                ExtendedNativeMethods.tobiigaze_register_gettime_callback(Handle, _getTimeWrapper.Callback, IntPtr.Zero);
            }
            else
            {
                ExtendedNativeMethods.tobiigaze_register_gettime_callback(Handle, null, IntPtr.Zero);
                _getTimeWrapper = null;
            }
        }

        public void DumpImagesAsync(int count, int frequency, CompletionStatusCallback completionStatusCallback)
        {
            // Throwing before the wrapper is created means a rejected call builds no wrapper.
            if (completionStatusCallback == null)
                throw new ArgumentNullException("completionStatusCallback");

            var listener = new AsyncCallbackWrapper(completionStatusCallback, CallbacksInProgress);
            // The casts to uint do not check sign, so a count of -1 is sent as 4294967295.
            ExtendedNativeMethods.tobiigaze_dump_images_async(Handle, (uint) count, (uint) frequency, listener.Callback,
                                                              IntPtr.Zero);
        }

        public void GetDiagnosticsReportAsync(bool includeImages, GetDiagnosticsReportCallback getDiagnosticsReportCallback)
        {
            if (getDiagnosticsReportCallback == null)
                throw new ArgumentNullException("getDiagnosticsReportCallback");

            var listener = new AsyncGetDiagnosticsReportCallbackWrapper(getDiagnosticsReportCallback, CallbacksInProgress);
            // The native side takes the flag as 1 or 0.
            ExtendedNativeMethods.tobiigaze_get_diagnostic_report_async(Handle, includeImages ? (uint)1 : (uint)0, 
                listener.Callback, IntPtr.Zero);
        }

        public IEnumerable<float> GetFrameRates()
        {
            var str = new List<float>();
            uint code = 0;
            var internalFrameRate = new InternalFrameRates();
            ExtendedNativeMethods.tobiigaze_get_frame_rates(Handle,
                                                            ref internalFrameRate,
                                                            ref code);
            ThrowOnError(ErrorMessage.ConvertToErrorCode(code));
            // Only the first ActualSize entries of Rates are copied, so an ActualSize of 0 yields
            // an empty list.
            for (var i = 0; i < (int) internalFrameRate.ActualSize; i++)
            {
                str.Add(internalFrameRate.Rates[i]);
            }
            return str;
        }

        public float GetFrameRate()
        {
            float frameRate = 0;
            uint code = 0;
            ExtendedNativeMethods.tobiigaze_get_frame_rate(Handle, ref frameRate, ref code);
            ThrowOnError(ErrorMessage.ConvertToErrorCode(code));
            return frameRate;
        }

        public void SetFrameRate(float frameRate)
        {
            uint code = 0;
            ExtendedNativeMethods.tobiigaze_set_frame_rate(Handle, frameRate, ref code);
            ThrowOnError(ErrorMessage.ConvertToErrorCode(code));
        }

        public void StartVideoStream()
        {
            uint code = 0;
            // The delegate from the constructor is passed on every call, and frames arrive through
            // OnVideoStreamData.
            ExtendedNativeMethods.tobiigaze_start_video_stream(Handle, _videoStreamListenerCallback, ref code, IntPtr.Zero);
            ThrowOnError(ErrorMessage.ConvertToErrorCode(code));
        }

        public void StopVideoStream()
        {
            uint code = 0;
            ExtendedNativeMethods.tobiigaze_stop_video_stream(Handle, ref code);
            ThrowOnError(ErrorMessage.ConvertToErrorCode(code));
        }

        public void RegisterNotificationCallback(NotificationCallback callback)
        {
            // Same register-or-clear pattern as RegisterGetTimeCallback: the wrapper stays in a
            // field while registered and is dropped after a null registration.
            if (callback != null)
            {
                _notificationWrapper = new NotificationWrapper(callback);
                ExtendedNativeMethods.tobiigaze_register_notification_callback(Handle,
                                                                               _notificationWrapper.Callback, IntPtr.Zero);
            }
            else
            {
                ExtendedNativeMethods.tobiigaze_register_notification_callback(Handle, null,
                                                                               IntPtr.Zero);
                _notificationWrapper = null;
            }
        }

        public void GetServiceChannelData(int command, ServiceChannelDataCallback callback)
        {
            // Each call with a callback replaces the stored wrapper, so only the most recent
            // request's wrapper is held. A null callback is still sent to the native side along
            // with the command.
            if (callback != null)
            {
                _serviceChannelDataCallbackWrapper = new ServiceChannelDataCallbackWrapper(callback);
                ExtendedNativeMethods.tobiigaze_get_service_channel_data(Handle, (uint) command,
                                                                         _serviceChannelDataCallbackWrapper.Callback,
                                                                         IntPtr.Zero);
            }
            else
            {
                ExtendedNativeMethods.tobiigaze_get_service_channel_data(Handle, (uint) command, null,
                                                                         IntPtr.Zero);
                _serviceChannelDataCallbackWrapper = null;
            }
        }

        public void GetDeviceState(DeviceStateCallback callback)
        {
            // Same pattern as the service-channel request: a new wrapper replaces the stored one,
            // and null is passed through before the field is cleared.
            if (callback != null)
            {
                _deviceStateCallbackWrapper = new DeviceStateCallbackWrapper(callback);
                ExtendedNativeMethods.tobiigaze_get_device_state(Handle, _deviceStateCallbackWrapper.Callback, IntPtr.Zero);
            }
            else
            {
                ExtendedNativeMethods.tobiigaze_get_device_state(Handle, null, IntPtr.Zero);
                _deviceStateCallbackWrapper = null;
            }
        }

        public void StartVideoStrobeStream()
        {
            uint code = 0;
            // Uses the strobe listener, whose handler raises the same VideoData event as the plain
            // stream.
            ExtendedNativeMethods.tobiigaze_start_video_strobe_stream(Handle, _videoStrobeStreamListenerCallback, ref code,
                                                               IntPtr.Zero);
            ThrowOnError(ErrorMessage.ConvertToErrorCode(code));
        }

        public void StopVideoStrobeStream()
        {
            uint code = 0;
            ExtendedNativeMethods.tobiigaze_stop_video_strobe_stream(Handle, ref code);
            ThrowOnError(ErrorMessage.ConvertToErrorCode(code));
        }

        public Point2D GazeDataExtensionToPoint2D(VideoDataExtension videoDataExtension)
        {
            uint code = 0;
            // The public value is copied into the interop layout before the native conversion, and
            // the X and Y of the result are copied into a new Point2D.
            var internalVideoDataExtension = VideoDataExtensionToInternalVideoDataExtension(videoDataExtension);
            var result = ExtendedNativeMethods.tobiigaze_gaze_data_extension_to_point_2d(ref internalVideoDataExtension,
                                                                                  ref code);
            var point2d = new Point2D(result.X, result.Y);
            return point2d;
        }

        public Point3D GazeDataExtensionToPoint3D(VideoDataExtension videoDataExtension)
        {
            uint code = 0;
            // Same conversion as GazeDataExtensionToPoint2D, with Z kept as well.
            var internalVideoDataExtension = VideoDataExtensionToInternalVideoDataExtension(videoDataExtension);
            var result = ExtendedNativeMethods.tobiigaze_gaze_data_extension_to_point_3d(ref internalVideoDataExtension,
                                                                                  ref code);
            var point3d = new Point3D(result.X, result.Y, result.Z);
            return point3d;
        }

        private static InternalVideoDataExtension VideoDataExtensionToInternalVideoDataExtension(
            VideoDataExtension videoDataExtension)
        {
            var id = new InternalVideoDataExtension();
            // Data is enumerated twice, once to count and once to copy, with Reset in between.
            // This needs an enumerator that supports Reset, as array enumerators do; enumerators
            // from iterator methods throw NotSupportedException. Three bytes give length 3, a
            // 3-byte array, ActualSize 3, and copies at indices 0, 1 and 2.
            var tmpEnumerator = videoDataExtension.Data.GetEnumerator();
            uint length = 0;
            id.ColumnID = (uint)videoDataExtension.ColumnId;
            while (tmpEnumerator.MoveNext())
            {
                length += 1;
            }
            id.Data = new byte[length];
            id.ActualSize = length;
            // The counter is reused as the write index for the second pass.
            length = 0;
            tmpEnumerator.Reset();
            while (tmpEnumerator.MoveNext())
            {
                id.Data.SetValue(tmpEnumerator.Current, length);
                length += 1;
            }
            return id;
        }

        private void OnVideoStreamData(ref InternalVideoData videodata, ref InternalVideoDataExtensions videoDataExtensions,
                                       IntPtr userdata)
        {
            // Copying the event to a local means a handler removed on another thread between the
            // null check and the call cannot cause a null invocation.
            var tmpEvent = VideoDataEvent;
            if (tmpEvent != null)
                tmpEvent(this,
                         new VideoDataEventArgs(new VideoData(videodata),
                                                ExtendedTobiiConverter.ToVideoDataExtensions(videoDataExtensions)));
        }

        private void OnVideoStrobeStreamData(ref InternalVideoStrobeData videoData,
                                             ref InternalVideoStrobeDataExtensions videoDataExtensions, IntPtr userData)
        {
            // Strobe frames go through the strobe overloads of the VideoData constructor and the
            // extension converter, then are raised on the same event as plain video frames.
            var tmpEvent = VideoDataEvent;
            if (tmpEvent != null)
                tmpEvent(this,
                         new VideoDataEventArgs(new VideoData(videoData),
                                                ExtendedTobiiConverter.ToVideoDataExtensions(videoDataExtensions)));
        }
    }
}
