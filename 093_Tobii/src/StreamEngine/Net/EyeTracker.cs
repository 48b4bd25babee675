/*
 * Wraps one native device handle, exposing its data streams as .NET events and optionally pumping
 * native callbacks on a background thread. Each public event keeps a private delegate list: adding
 * a handler subscribes the native stream with a stored callback delegate, and removing the last
 * handler unsubscribes it. The native side calls the private On… methods, which forward to the
 * current handlers. All subscription changes share one lock. Dispose stops the callback thread
 * before destroying the handle and setting Context to zero.
 */
using System;
using System.Linq;
using System.Threading;

namespace Tobii.StreamEngine.Net
{
    /// <summary>
    /// Only the internal constructor creates instances, so code outside the assembly gets one
    /// through EyeTrackerFactory.Create.
    /// </summary>
    public class EyeTracker : IDisposable, IEyeTracker
    {
        /// <summary>
        /// These delegates are created once in the constructor and kept in fields. Every subscribe
        /// call then passes the same instance, and the delegate stays reachable while native code
        /// holds its pointer. A delegate passed only as a temporary could be garbage collected
        /// while native code still calls it.
        /// </summary>
        private readonly tobii_notifications_callback_t _notificationCallback;
        private readonly tobii_gaze_point_callback_t _gazePointCallback;
        private readonly tobii_gaze_origin_callback_t _gazeOriginCallback;
        private readonly tobii_eye_position_normalized_callback_t _eyePositionNormalizedCallback;
        private readonly tobii_gaze_data_callback_t _gazeDataCallback;
        private readonly tobii_user_presence_callback_t _userPresenceCallback;
        private readonly tobii_head_pose_callback_t _headPoseCallback;
        private readonly tobii_user_position_guide_callback_t _userPositionGuideCallback;
        /// <summary>
        /// Null when no loop thread exists. StartProcessingCallbacks creates it and
        /// StopProcessingCallbacks clears it.
        /// </summary>
        private Thread _callbackThread;
        /// <summary>
        /// Volatile so the callback thread sees a stop written by another thread on its next check
        /// rather than a cached value.
        /// </summary>
        private volatile bool _isEnabled;
        /// <summary>
        /// One lock is shared by the add and remove accessors of all eight events, so no two
        /// subscription changes on this instance run at once.
        /// </summary>
        private readonly object _eventLock = new object();

        /// <summary>
        /// The handle passed in becomes owned by this object; Dispose destroys it.
        /// </summary>
        internal EyeTracker(IntPtr context)
        {
            Context = context;
            _notificationCallback = OnNotification;
            _gazePointCallback = OnGazePoint;
            _gazeOriginCallback = OnGazeOrigin;
            _eyePositionNormalizedCallback = OnEyePositionNormalized;
            _gazeDataCallback = OnGazeData;
            _userPresenceCallback = OnUserPresence;
            _headPoseCallback = OnHeadPose;
            _userPositionGuideCallback = OnUserPositionGuide;
        }

        public IntPtr Context { get; private set; }

        /// <summary>
        /// Throws TobiiApiException for any result other than success; otherwise returns the struct
        /// filled by the native call.
        /// </summary>
        public tobii_device_info_t GetDeviceInfo()
        {
            tobii_device_info_t deviceInfo;
            var result = Interop.tobii_get_device_info(Context, out deviceInfo);
            if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                throw new TobiiApiException(result);
            }

            return deviceInfo;
        }

        private event tobii_notifications_callback_t NotificationInternal;
        /// <summary>
        /// Every add first appends the handler and then calls subscribe, even when the stream is
        /// already active. ALREADY_SUBSCRIBED is accepted as success. For example, the first
        /// handler gets NO_ERROR and a second may get ALREADY_SUBSCRIBED; both are accepted and
        /// both receive notifications. The other seven events follow this same pattern.
        /// </summary>
        public event tobii_notifications_callback_t Notification
        {
            add
            {
                lock (_eventLock)
                {
                    NotificationInternal += value;
                    // The same stored delegate is passed each time, with 0 as the user-data value
                    // that is handed back to the callback.
                    var result = Interop.tobii_notifications_subscribe(Context, _notificationCallback, 0);
                    if (result != tobii_error_t.TOBII_ERROR_NO_ERROR && result != tobii_error_t.TOBII_ERROR_ALREADY_SUBSCRIBED)
                    {
                        throw new TobiiApiException(result);
                    }
                }
            }

            remove
            {
                lock (_eventLock)
                {
                    NotificationInternal -= value;
                    // The native stream is unsubscribed only once the last managed handler has
                    // been removed. Removing one of two handlers leaves it active.
                    if (NotificationInternal == null)
                    {
                        UnsubscribeNotifications();
                    }
                }
            }
        }

        private void UnsubscribeNotifications()
        {
            var result = Interop.tobii_notifications_unsubscribe(Context);

            // NOT_SUBSCRIBED is accepted, so unsubscribing a stream that is not active does not
            // throw.
            if (result != tobii_error_t.TOBII_ERROR_NO_ERROR && result != tobii_error_t.TOBII_ERROR_NOT_SUBSCRIBED)
            {
                throw new TobiiApiException(result);
            }
        }

        private void OnNotification(ref tobii_notification_t notification, IntPtr userData)
        {
            // Copying the list to a local means a concurrent remove between the null check and the
            // call cannot make it null. The call runs outside _eventLock.
            var handler = NotificationInternal;
            if (handler != null)
            {
                // Every handler in the list receives the same ref argument, so a change one
                // handler makes to the struct is seen by the handlers after it.
                handler(ref notification, userData);
            }
        }

        private event tobii_gaze_origin_callback_t GazeOriginInternal;
        /// <summary>
        /// Same subscribe-on-add, unsubscribe-on-last-remove pattern as Notification, for the gaze
        /// origin stream.
        /// </summary>
        public event tobii_gaze_origin_callback_t GazeOrigin
        {
            add
            {
                lock (_eventLock)
                {
                    GazeOriginInternal += value;
                    var result = Interop.tobii_gaze_origin_subscribe(Context, _gazeOriginCallback, 0);
                    if (result != tobii_error_t.TOBII_ERROR_NO_ERROR && result != tobii_error_t.TOBII_ERROR_ALREADY_SUBSCRIBED)
                    {
                        throw new TobiiApiException(result);
                    }
                }
            }

            remove
            {
                lock (_eventLock)
                {
                    GazeOriginInternal -= value;
                    if (GazeOriginInternal == null)
                    {
                        UnsubscribeGazeOrigin();
                    }
                }
            }
        }

        private void UnsubscribeGazeOrigin()
        {
            var result = Interop.tobii_gaze_origin_unsubscribe(Context);

            if (result != tobii_error_t.TOBII_ERROR_NO_ERROR && result != tobii_error_t.TOBII_ERROR_NOT_SUBSCRIBED)
            {
                throw new TobiiApiException(result);
            }
        }

        private void OnGazeOrigin(ref tobii_gaze_origin_t gazeOrigin, IntPtr userData)
        {
            var handler = GazeOriginInternal;
            if (handler != null)
            {
                handler(ref gazeOrigin, userData);
            }
        }

        private event tobii_eye_position_normalized_callback_t EyePositionNormalizedInternal;
        /// <summary>
        /// Same pattern as Notification, for normalized eye positions.
        /// </summary>
        public event tobii_eye_position_normalized_callback_t EyePositionNormalized
        {
            add
            {
                lock (_eventLock)
                {
                    EyePositionNormalizedInternal += value;
                    var result = Interop.tobii_eye_position_normalized_subscribe(Context, _eyePositionNormalizedCallback, 0);
                    if (result != tobii_error_t.TOBII_ERROR_NO_ERROR && result != tobii_error_t.TOBII_ERROR_ALREADY_SUBSCRIBED)
                    {
                        throw new TobiiApiException(result);
                    }
                }
            }

            remove
            {
                lock (_eventLock)
                {
                    EyePositionNormalizedInternal -= value;
                    if (EyePositionNormalizedInternal == null)
                    {
                        UnsubscribeEyePositionNormalized();
                    }
                }
            }
        }

        private void UnsubscribeEyePositionNormalized()
        {
            var result = Interop.tobii_eye_position_normalized_unsubscribe(Context);

            if (result != tobii_error_t.TOBII_ERROR_NO_ERROR && result != tobii_error_t.TOBII_ERROR_NOT_SUBSCRIBED)
            {
                throw new TobiiApiException(result);
            }
        }

        private void OnEyePositionNormalized(ref tobii_eye_position_normalized_t eyePosition, IntPtr userData)
        {
            var handler = EyePositionNormalizedInternal;
            if (handler != null)
            {
                handler(ref eyePosition, userData);
            }
        }

        private event tobii_gaze_point_callback_t GazePointInternal;
        /// <summary>
        /// Same pattern as Notification, for gaze points.
        /// </summary>
        public event tobii_gaze_point_callback_t GazePoint
        {
            add
            {
                lock (_eventLock)
                {
                    GazePointInternal += value;
                    var result = Interop.tobii_gaze_point_subscribe(Context, _gazePointCallback, 0);
                    if (result != tobii_error_t.TOBII_ERROR_NO_ERROR && result != tobii_error_t.TOBII_ERROR_ALREADY_SUBSCRIBED)
                    {
                        throw new TobiiApiException(result);
                    }
                }
            }

            remove
            {
                lock (_eventLock)
                {
                    GazePointInternal -= value;
                    if (GazePointInternal == null)
                    {
                        UnsubscribeGazePoint();
                    }
                }
            }
        }

        private void UnsubscribeGazePoint()
        {
            var result = Interop.tobii_gaze_point_unsubscribe(Context);

            if (result != tobii_error_t.TOBII_ERROR_NO_ERROR && result != tobii_error_t.TOBII_ERROR_NOT_SUBSCRIBED)
            {
                throw new TobiiApiException(result);
            }
        }

        private void OnGazePoint(ref tobii_gaze_point_t gazePoint, IntPtr userData)
        {
            var handler = GazePointInternal;
            if (handler != null)
            {
                handler(ref gazePoint, userData);
            }
        }

        private event tobii_gaze_data_callback_t GazeDataInternal;
        /// <summary>
        /// Same pattern as Notification, for combined gaze data.
        /// </summary>
        public event tobii_gaze_data_callback_t GazeData
        {
            add
            {
                lock (_eventLock)
                {
                    GazeDataInternal += value;
                    var result = Interop.tobii_gaze_data_subscribe(Context, _gazeDataCallback, 0);
                    if (result != tobii_error_t.TOBII_ERROR_NO_ERROR && result != tobii_error_t.TOBII_ERROR_ALREADY_SUBSCRIBED)
                    {
                        throw new TobiiApiException(result);
                    }
                }
            }

            remove
            {
                lock (_eventLock)
                {
                    GazeDataInternal -= value;
                    if (GazeDataInternal == null)
                    {
                        UnsubscribeGazeData();
                    }
                }
            }
        }

        private void UnsubscribeGazeData()
        {
            var result = Interop.tobii_gaze_data_unsubscribe(Context);

            if (result != tobii_error_t.TOBII_ERROR_NO_ERROR && result != tobii_error_t.TOBII_ERROR_NOT_SUBSCRIBED)
            {
                throw new TobiiApiException(result);
            }
        }

        private void OnGazeData(ref tobii_gaze_data_t gazeData, IntPtr userData)
        {
            var handler = GazeDataInternal;
            if (handler != null)
            {
                handler(ref gazeData, userData);
            }
        }

        private event tobii_user_presence_callback_t UserPresenceInternal;
        /// <summary>
        /// Same pattern as Notification, for user presence.
        /// </summary>
        public event tobii_user_presence_callback_t UserPresence
        {
            add
            {
                lock (_eventLock)
                {
                    UserPresenceInternal += value;
                    var result = Interop.tobii_user_presence_subscribe(Context, _userPresenceCallback, 0);
                    if (result != tobii_error_t.TOBII_ERROR_NO_ERROR && result != tobii_error_t.TOBII_ERROR_ALREADY_SUBSCRIBED)
                    {
                        throw new TobiiApiException(result);
                    }
                }
            }

            remove
            {
                lock (_eventLock)
                {
                    UserPresenceInternal -= value;
                    if (UserPresenceInternal == null)
                    {
                        UnsubscribeUserPresence();
                    }
                }
            }
        }

        private void UnsubscribeUserPresence()
        {
            var result = Interop.tobii_user_presence_unsubscribe(Context);

            if (result != tobii_error_t.TOBII_ERROR_NO_ERROR && result != tobii_error_t.TOBII_ERROR_NOT_SUBSCRIBED)
            {
                throw new TobiiApiException(result);
            }
        }

        /// <summary>
        /// Unlike the other streams, status and timestamp arrive by value, so handlers cannot alter
        /// what later handlers see.
        /// </summary>
        private void OnUserPresence(tobii_user_presence_status_t status, Int64 timestamp_us, IntPtr userData)
        {
            var handler = UserPresenceInternal;
            if (handler != null)
            {
                handler(status, timestamp_us, userData);
            }
        }

        private event tobii_head_pose_callback_t HeadPoseInternal;
        /// <summary>
        /// Same pattern as Notification, for head pose.
        /// </summary>
        public event tobii_head_pose_callback_t HeadPose
        {
            add
            {
                lock (_eventLock)
                {
                    HeadPoseInternal += value;
                    var result = Interop.tobii_head_pose_subscribe(Context, _headPoseCallback, 0);
                    if (result != tobii_error_t.TOBII_ERROR_NO_ERROR && result != tobii_error_t.TOBII_ERROR_ALREADY_SUBSCRIBED)
                    {
                        throw new TobiiApiException(result);
                    }
                }
            }

            remove
            {
                lock (_eventLock)
                {
                    HeadPoseInternal -= value;
                    if (HeadPoseInternal == null)
                    {
                        UnsubscribeHeadPose();
                    }
                }
            }
        }

        private void UnsubscribeHeadPose()
        {
            var result = Interop.tobii_head_pose_unsubscribe(Context);

            if (result != tobii_error_t.TOBII_ERROR_NO_ERROR && result != tobii_error_t.TOBII_ERROR_NOT_SUBSCRIBED)
            {
                throw new TobiiApiException(result);
            }
        }

        private void OnHeadPose(ref tobii_head_pose_t headPose, IntPtr userData)
        {
            var handler = HeadPoseInternal;
            if (handler != null)
            {
                handler(ref headPose, userData);
            }
        }

        private event tobii_user_position_guide_callback_t UserPositionGuideInternal;
        /// <summary>
        /// Same pattern as Notification, for user position guide data.
        /// </summary>
        public event tobii_user_position_guide_callback_t UserPositionGuide
        {
            add
            {
                lock (_eventLock)
                {
                    UserPositionGuideInternal += value;
                    var result = Interop.tobii_user_position_guide_subscribe(Context, _userPositionGuideCallback, 0);
                    if (result != tobii_error_t.TOBII_ERROR_NO_ERROR && result != tobii_error_t.TOBII_ERROR_ALREADY_SUBSCRIBED)
                    {
                        throw new TobiiApiException(result);
                    }
                }
            }

            remove
            { 
                lock (_eventLock)
                {
                    UserPositionGuideInternal -= value;
                    if (UserPositionGuideInternal == null)
                    {
                        UnsubscribeUserPositionGuide();
                    }
                }
            }
        }

        private void UnsubscribeUserPositionGuide()
        {
            var result = Interop.tobii_user_position_guide_unsubscribe(Context);

            if (result != tobii_error_t.TOBII_ERROR_NO_ERROR && result != tobii_error_t.TOBII_ERROR_NOT_SUBSCRIBED)
            {
                throw new TobiiApiException(result);
            }
        }

        private void OnUserPositionGuide(ref tobii_user_position_guide_t userPositionGuide, IntPtr userData)
        {
            var handler = UserPositionGuideInternal;
            if (handler != null)
            {
                handler(ref userPositionGuide, userData);
            }
        }
        
        /// <summary>
        /// Creates the loop thread if needed, enables the loop, starts the thread, and returns once
        /// the thread reports it is alive.
        /// </summary>
        public void StartProcessingCallbacks()
        {
            if (_callbackThread == null)
            {
                // A background thread does not keep the process alive at exit if
                // StopProcessingCallbacks is never called.
                _callbackThread = new Thread(RunProcessCallbackLoop) { IsBackground = true, Name = "Tobii Eye Tracker Callback Thread" };
            }

            // The flag must be set before Start; otherwise the loop could read false on its first
            // check and exit at once.
            _isEnabled = true;

            _callbackThread.Start();

            while (!_callbackThread.IsAlive)
            {
                // Busy wait here, can't use Join since that can't be called from the same thread that's running
            }
        }

        /// <summary>
        /// Does nothing if no loop thread exists.
        /// </summary>
        public void StopProcessingCallbacks()
        {
            if (_callbackThread == null)
            {
                return;
            }

            // The loop reads the flag only between iterations and around reconnect sleeps. It
            // therefore exits after its current wait and process calls return.
            _isEnabled = false;

            //If we don't manage to close in 1 second, just proceed anyway.
            _callbackThread.Join(1000);

            // Clearing the field lets a later StartProcessingCallbacks create a fresh thread.
            _callbackThread = null;
        }

        /// <summary>
        /// Returns the native result code instead of throwing, so the loop can inspect connection
        /// errors itself.
        /// </summary>
        public tobii_error_t ProcessCallbacks()
        {
            return Interop.tobii_device_process_callbacks(Context);
        }

        /// <summary>
        /// Each pass waits on this device, then processes callbacks. A connection failure switches
        /// to reconnect attempts every 500 ms until the result is neither failure code, or until
        /// the loop is disabled. For example, two failed reconnects followed by a success give two
        /// sleeps of about one second in total before normal processing resumes. Other error
        /// results are ignored and the loop continues.
        /// </summary>
        private void RunProcessCallbackLoop()
        {
            while (_isEnabled)
            {
                // Only this device's handle is passed, and the result of the wait is not checked.
                Interop.tobii_wait_for_callbacks(new[] { Context });

                var result = ProcessCallbacks();
                if (result == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED ||
                    result == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED_DRIVER)
                {
                    result = Interop.tobii_device_reconnect(Context);
                    while (result == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED ||
                           result == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED_DRIVER)
                    {
                        // The flag is checked on both sides of the sleep, so a stop is noticed
                        // within one 500 ms sleep, inside the one-second join in
                        // StopProcessingCallbacks.
                        if (!_isEnabled) return;
                        Thread.Sleep(500);
                        if (!_isEnabled) return;
                        result = Interop.tobii_device_reconnect(Context);
                    }
                }
            }
        }
        
        /// <summary>
        /// The callback thread is stopped first so the loop is not using Context when the handle is
        /// destroyed. The destroy result is not checked.
        /// </summary>
        public void Dispose()
        {
            StopProcessingCallbacks();
            Interop.tobii_device_destroy(Context);
            Context = IntPtr.Zero;
            Thread.Sleep(50);
        }
    }
}
