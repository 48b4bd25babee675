/*
 * Wraps one Stream Engine eye tracker device behind the EyeX error codes and events. Connect opens
 * the device, subscribes to notifications and display id changes, and caches capability flags. The
 * Start/Stop methods attach or detach the gaze, presence and head pose callbacks, which raise this
 * class's events. RunEventLoop pumps device callbacks on the caller's thread until it is stopped,
 * reconnecting on connection failures. DisposeEyeTracker, called by Connect and Dispose, stops
 * that loop and waits on a shared ManualResetEvent before freeing the device, so the loop and
 * device teardown never overlap.
 */
using System;
using System.Threading;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Config;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.StreamEngine;
using Tobii.StreamEngine.Net;
using static Tobii.StreamEngine.PartnerInterop;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Registry.Driver;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.EyeTracking
{
    internal sealed class ConfigurableEyeTracker : DisposableBase, IConfigurableEyeTracker
    {
        /// <summary>
        /// May be null, because the short constructor passes null, so every use goes through the
        /// null-conditional operator; when it is set, each Start/Stop pair registers and
        /// unregisters exactly one subscription.
        /// </summary>
        private readonly IDeviceStreamStateInfo _globalDeviceStreamStateInfo;
        private readonly IStreamEngineEyeTrackerFactory _streamEngineEyeTrackerFactory;
        private readonly IDriverAccountProvider _driverAccountProvider;
        /// <summary>
        /// Read only by SetCalibration, which takes a timestamp before and after applying the
        /// calibration to measure how long the device took.
        /// </summary>
        private readonly ITimeProvider _timeProvider;

        // Used to signal the eye tracking loop that it is time to quit.
        private volatile bool _processCallbacks = false;

        /// <summary>
        /// Signaled whenever no event loop is running: RunEventLoop resets it on entry and sets it
        /// in its finally block, and DisposeEyeTracker blocks on it before freeing the device.
        /// </summary>
        private readonly ManualResetEvent _messagePumpRunning;

        /// <summary>
        /// Capability flags are false until Connect queries the device, and Connect overwrites all
        /// four on each successful call.
        /// </summary>
        private bool _isEyeballCenterCapabilityAvailable = false;
        private bool _isPowerSaveCapabilityAvailable = false;
        private bool _isWakeOnGazeCapabilityAvailable = false;
        private bool _isFaceIdCapabilityAvailable = false;

        /// <summary>
        /// Baseline for the gaze timestamp jump check; StartGazeTracking clears the flag so the
        /// first sample after a restart becomes the new baseline instead of being compared with a
        /// stale one.
        /// </summary>
        private bool _hasInitialTimestamp = false;
        private long _previousSystemTimestampUs = 0L;

        /// <summary>
        /// These flags make each Start/Stop call idempotent, and keep callback subscriptions and
        /// stream state registrations balanced one to one.
        /// </summary>
        private bool _isGazeTracking = false;
        private bool _isPresenceTracking = false;
        private bool _isHeadPoseTracking = false;
        /// <summary>
        /// Last presence timestamp received, used by StopPresenceTracking to stamp the final
        /// Unknown sample just after it.
        /// </summary>
        private long _previousPresenceTimestampUs = 0L;

        // This member variable is needed to keep a reference to the notification callback for the entire lifetime of the eye tracker.
        // Otherwise the garbage collector will collect the callback delegate and crash the process.
        private tobii_notifications_callback_t _notificationCallback;

        // This member variable is needed to keep a reference to the displayId callback for the entire lifetime of the eye tracker.
        // Otherwise the garbage collector will collect the callback delegate and crash the process.
        private readonly tobii_display_id_callback_t _displayIdCallback;

        /// <summary>
        /// Uses the default factory with no global stream state and no time provider.
        /// </summary>
        public ConfigurableEyeTracker(Uri uri, IDriverAccountProvider driverAccountProvider) : this(uri, DefaultStreamEngineEyeTrackerFactory.Instance, driverAccountProvider, null, null)
        {
        }

        /// <summary>
        /// Only uri and the factory are validated; the remaining arguments may be null.
        /// </summary>
        public ConfigurableEyeTracker(Uri uri, IStreamEngineEyeTrackerFactory streamEngineEyeTrackerFactory, IDriverAccountProvider driverAccountProvider, IDeviceStreamStateInfo globalStreamStateInfo, ITimeProvider timeProvider)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            if (streamEngineEyeTrackerFactory == null)
                throw new ArgumentNullException(nameof(streamEngineEyeTrackerFactory));

            this.Uri = uri;
            // Created signaled so that DisposeEyeTracker does not block when no event loop has
            // ever run.
            _messagePumpRunning = new ManualResetEvent(true);
            _streamEngineEyeTrackerFactory = streamEngineEyeTrackerFactory;
            _timeProvider = timeProvider;
            _driverAccountProvider = driverAccountProvider;
            // Both callbacks are bound to delegates once here, so the same instances are used for
            // subscribing and kept alive by these fields.
            _notificationCallback = NotificationCallback;
            _displayIdCallback = DisplayIdCallback;
            _globalDeviceStreamStateInfo = globalStreamStateInfo;
        }

        public event EventHandler<GazeEventArgs> GazeData;
        public event EventHandler<RawPresenceData> PresenceData;
        public event EventHandler<NotificationEventArgs> NotificationData;
        public event EventHandler<HeadPoseEventArgs> HeadPoseData;
        public event EventHandler<string> DisplayIdData;

        public IEyeTracker EyeTracker { get; private set; }

        public bool IsEyeballCenterCapabilityAvailable => _isEyeballCenterCapabilityAvailable;

        public bool IsPowerSaveCapabilityAvailable => _isPowerSaveCapabilityAvailable;

        public bool IsWakeOnGazeCapabilityAvailable => _isWakeOnGazeCapabilityAvailable;

        /// <summary>
        /// Opens the device (with the licence key, when there is one) and subscribes to its
        /// notifications and display id, then reads which internal capabilities it grants. A
        /// device opened before is let go first, so only one event loop ever runs on this tracker.
        /// </summary>
        public EyeXInternalErrorCode Connect()
        {
            // Stops any running loop and frees a previous device before opening a new one.
            DisposeEyeTracker();

            try
            {
                var licenseKey = LicenseKeyHelper.GetLicenseKey(_driverAccountProvider);
                // A null or empty licence key is passed as a null array rather than as an array
                // holding an empty key.
                EyeTracker = _streamEngineEyeTrackerFactory.Create(Uri, string.IsNullOrEmpty(licenseKey) ? null : new[] { licenseKey });
                EyeTracker.Notification += _notificationCallback;

                // A failed display id subscription is only logged; Connect still succeeds and
                // DisplayIdData simply never fires.
                var result = Interop.tobii_display_id_subscribe(EyeTracker.Context, _displayIdCallback, IntPtr.Zero);
                if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    this.LogInfo("Display id is not available: " + result);
                }

                // A capability counts as available only when the query succeeds and reports
                // support.
                _isEyeballCenterCapabilityAvailable = IsInternalCapabilitySupported(tobii_internal_capability_t.TOBII_INTERNAL_CAPABILITY_EYEBALL_CENTER);
                _isPowerSaveCapabilityAvailable = IsInternalCapabilitySupported(tobii_internal_capability_t.TOBII_INTERNAL_CAPABILITY_POWER_SAVE);
                _isWakeOnGazeCapabilityAvailable = IsInternalCapabilitySupported(tobii_internal_capability_t.TOBII_INTERNAL_CAPABILITY_REMOTE_WAKE);
                _isFaceIdCapabilityAvailable = IsInternalCapabilitySupported(tobii_internal_capability_t.TOBII_INTERNAL_CAPABILITY_FACE_ID);
                return EyeXInternalErrorCode.NoError;
            }
            catch (TobiiApiException e)
            {
                this.LogInfo($"Connect failed with error ({e.ResultCode})");
                return InternalApiHelper.ApiResultToEyeXInternalErrorCode(e.ResultCode);
            }
            catch (Exception e)
            {
                this.LogWarning("Connect failed", e);
                return EyeXInternalErrorCode.UnknownError;
            }
        }

        /// <summary>
        /// A query error is treated the same as "not supported", so the result is false unless the
        /// call returns no error and sets supported to true.
        /// </summary>
        private bool IsInternalCapabilitySupported(tobii_internal_capability_t capability)
        {
            bool supported;
            var result = tobii_internal_capability_supported(EyeTracker.Context, capability, out supported);
            return result == tobii_error_t.TOBII_ERROR_NO_ERROR && supported;
        }

        /// <summary>
        /// Makes a single reconnect attempt on the existing device and reports its mapped result; a
        /// missing device gives ConnectionFailed instead of throwing.
        /// </summary>
        public EyeXInternalErrorCode Reconnect()
        {
            try
            {
                if (EyeTracker == null)
                {
                    this.LogWarning("Reconnection failed due to missing device.");
                    return EyeXInternalErrorCode.ConnectionFailed;
                }

                EyeXInternalErrorCode apiCode = InternalApiHelper.ApiResultToEyeXInternalErrorCode(Interop.tobii_device_reconnect(EyeTracker.Context));
                if (apiCode == EyeXInternalErrorCode.NoError)
                {
                    this.LogDebug("Reconnected successfully.");
                }
                else
                {
                    this.LogInfo(String.Format("Reconnection failed with errorCode:{0}", apiCode));
                }
                return apiCode;
            }
            catch (TobiiApiException e)
            {
                this.LogInfo("Reconnect, TobiiApiException: ", e);
                return InternalApiHelper.ApiResultToEyeXInternalErrorCode(e.ResultCode);
            }
            catch (Exception e)
            {
                this.LogError("Error reconnecting to device", e);
                return EyeXInternalErrorCode.UnknownError;
            }
        }

        /// <summary>
        /// Throws when there is no device; a device that does not support pausing reports NoError,
        /// so callers can pause every tracker the same way.
        /// </summary>
        public EyeXInternalErrorCode Pause()
        {
            AssertEyeTrackerNotNull();

            tobii_error_t result = tobii_pause_device(EyeTracker.Context);
            this.LogInfo($"Pausing device, result: {result}");

            if (result == tobii_error_t.TOBII_ERROR_NOT_SUPPORTED)
            {
                return EyeXInternalErrorCode.NoError;
            }

            return InternalApiHelper.ApiResultToEyeXInternalErrorCode(result);
        }

        /// <summary>
        /// Mirrors Pause: NOT_SUPPORTED counts as success, every other result is mapped.
        /// </summary>
        public EyeXInternalErrorCode Resume()
        {
            AssertEyeTrackerNotNull();

            tobii_error_t result = tobii_resume_device(EyeTracker.Context);
            this.LogInfo($"Resuming device, result: {result}");

            if (result == tobii_error_t.TOBII_ERROR_NOT_SUPPORTED)
            {
                return EyeXInternalErrorCode.NoError;
            }

            return InternalApiHelper.ApiResultToEyeXInternalErrorCode(result);
        }

        /// <summary>
        /// Calling it again while gaze tracking is active returns NoError without subscribing a
        /// second time.
        /// </summary>
        public EyeXInternalErrorCode StartGazeTracking()
        {
            AssertEyeTrackerNotNull();

            if (_isGazeTracking)
            {
                return EyeXInternalErrorCode.NoError;
            }

            this.LogInfo("Start gaze tracking");

            try
            {
                // Clearing the flag first means the first sample after this call is taken as the
                // baseline rather than compared with the timestamp from an earlier session.
                _hasInitialTimestamp = false;
                // The flag and the registration come after the subscription, so if it throws, the
                // state stays "not tracking" and nothing is registered.
                EyeTracker.GazeData += GazeDataCallback;
                _isGazeTracking = true;
                _globalDeviceStreamStateInfo?.Gaze.RegisterSubscription();
                return EyeXInternalErrorCode.NoError;
            }
            catch (TobiiApiException e)
            {
                return InternalApiHelper.ApiResultToEyeXInternalErrorCode(e.ResultCode);
            }
            catch (Exception)
            {
                return EyeXInternalErrorCode.UnknownError;
            }
        }

        /// <summary>
        /// Same idempotent pattern as StartGazeTracking, without a timestamp reset.
        /// </summary>
        public EyeXInternalErrorCode StartPresenceTracking()
        {
            AssertEyeTrackerNotNull();

            if (_isPresenceTracking)
            {
                return EyeXInternalErrorCode.NoError;
            }

            this.LogInfo("Start presence tracking");

            try
            {
                EyeTracker.UserPresence += PresenceDataCallback;
                _isPresenceTracking = true;
                _globalDeviceStreamStateInfo?.Presence.RegisterSubscription();
                return EyeXInternalErrorCode.NoError;
            }
            catch (TobiiApiException e)
            {
                return InternalApiHelper.ApiResultToEyeXInternalErrorCode(e.ResultCode);
            }
            catch (Exception)
            {
                return EyeXInternalErrorCode.UnknownError;
            }
        }

        /// <summary>
        /// Same idempotent pattern as StartGazeTracking.
        /// </summary>
        public EyeXInternalErrorCode StartHeadPoseTracking()
        {
            AssertEyeTrackerNotNull();

            if (_isHeadPoseTracking)
            {
                return EyeXInternalErrorCode.NoError;
            }

            try
            {
                this.LogInfo("Start head pose tracking");
                EyeTracker.HeadPose += HeadPoseCallback;
                _isHeadPoseTracking = true;
                _globalDeviceStreamStateInfo?.HeadPose.RegisterSubscription();
                return EyeXInternalErrorCode.NoError;
            }
            catch (TobiiApiException e)
            {
                return InternalApiHelper.ApiResultToEyeXInternalErrorCode(e.ResultCode);
            }
            catch (Exception)
            {
                return EyeXInternalErrorCode.UnknownError;
            }
        }

        /// <summary>
        /// Calling it when gaze tracking is not active returns NoError and leaves the stream state
        /// untouched.
        /// </summary>
        public EyeXInternalErrorCode StopGazeTracking()
        {
            AssertEyeTrackerNotNull();

            if (!_isGazeTracking)
            {
                return EyeXInternalErrorCode.NoError;
            }

            try
            {
                this.LogInfo("Stopping gaze tracking");
                EyeTracker.GazeData -= GazeDataCallback;
                _isGazeTracking = false;
                _globalDeviceStreamStateInfo?.Gaze.UnregisterSubscription();
                return EyeXInternalErrorCode.NoError;
            }
            catch (TobiiApiException e)
            {
                return InternalApiHelper.ApiResultToEyeXInternalErrorCode(e.ResultCode);
            }
            catch (Exception)
            {
                return EyeXInternalErrorCode.UnknownError;
            }
        }

        public EyeXInternalErrorCode StopPresenceTracking()
        {
            AssertEyeTrackerNotNull();

            if (!_isPresenceTracking)
            {
                return EyeXInternalErrorCode.NoError;
            }

            try
            {
                this.LogInfo("Stopping presence tracking");
                EyeTracker.UserPresence -= PresenceDataCallback;
                _isPresenceTracking = false;
                // After unsubscribing, listeners get one final Unknown status stamped one
                // microsecond after the last real sample. For example, a last timestamp of
                // 5,000,000 gives 5,000,001, so the closing sample always sorts after real data.
                PresenceData?.Invoke(this, new RawPresenceData(PresenceStatus.Unknown, _previousPresenceTimestampUs+1));
                _globalDeviceStreamStateInfo?.Presence.UnregisterSubscription();
                return EyeXInternalErrorCode.NoError;
            }
            catch (TobiiApiException e)
            {
                return InternalApiHelper.ApiResultToEyeXInternalErrorCode(e.ResultCode);
            }
            catch (Exception)
            {
                return EyeXInternalErrorCode.UnknownError;
            }
        }

        /// <summary>
        /// Same idempotent pattern as StopGazeTracking.
        /// </summary>
        public EyeXInternalErrorCode StopHeadPoseTracking()
        {
            AssertEyeTrackerNotNull();

            if (!_isHeadPoseTracking)
            {
                return EyeXInternalErrorCode.NoError;
            }

            try
            {
                this.LogInfo("Stopping head pose tracking");
                EyeTracker.HeadPose -= HeadPoseCallback;
                _isHeadPoseTracking = false;
                _globalDeviceStreamStateInfo?.HeadPose.UnregisterSubscription();
                return EyeXInternalErrorCode.NoError;
            }
            catch (TobiiApiException e)
            {
                return InternalApiHelper.ApiResultToEyeXInternalErrorCode(e.ResultCode);
            }
            catch (Exception)
            {
                return EyeXInternalErrorCode.UnknownError;
            }
        }

        #region IDevice

        public Uri Uri { get; }

        /// <summary>
        /// With no device this returns true; otherwise it reports the writable-display-area
        /// capability and throws InvalidOperationException if the query fails.
        /// </summary>
        public bool IsPeripheral
        {
            get
            {
                if (EyeTracker == null)
                {
                    return true;
                }

                var capabilitySupported = false;
                var apiResult = Interop.tobii_capability_supported(EyeTracker.Context, tobii_capability_t.TOBII_CAPABILITY_DISPLAY_AREA_WRITABLE, out capabilitySupported);
                if (apiResult != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    throw new InvalidOperationException("IsPeripheral failed with errorcode " + apiResult);
                }
                return capabilitySupported;
            }
        }

        /// <summary>
        /// Blocks the calling thread until the flag is cleared by BreakEventLoop or
        /// DisposeEyeTracker, or until an error that reconnecting cannot resolve, which leaves as a
        /// converted EyeX exception.
        /// </summary>
        public void RunEventLoop()
        {
            try
            {
                _processCallbacks = true;

                // When expressing logic regarding whether the tracker message pump is running we are referring to the loop ProcessCallbacks()/msg_pump_unlocked_clear
                _messagePumpRunning.Reset();

                // The context is read once, so the wait and any reconnect attempts target the
                // device that was open when the loop started.
                var device = this.EyeTracker.Context;
                var tkContexts = new[] {device};

                while (_processCallbacks)
                {
                    tobii_error_t res;

                    res = Interop.tobii_wait_for_callbacks(tkContexts);
                    // Checking the flag again after the wait returns lets a stop request made
                    // during the wait skip processing.
                    if (_processCallbacks)
                    {
                        if (res != tobii_error_t.TOBII_ERROR_NO_ERROR)
                        {
                            // A failed wait only costs a one-millisecond pause; callbacks are
                            // still processed afterwards.
                            Thread.Sleep(1);
                        }

                        res = this.EyeTracker.ProcessCallbacks();
                        if (res != tobii_error_t.TOBII_ERROR_NO_ERROR)
                        {
                            // Connection failures get retried reconnects; any other error, or a
                            // reconnect that ends in failure, stops the loop.
                            res = this.TryReconnectOnConnectionFailures(device, res);
                            if (res != tobii_error_t.TOBII_ERROR_NO_ERROR)
                            {
                                // The flag is cleared before throwing so the tracker reads as
                                // stopped.
                                _processCallbacks = false;
                                this.LogDebug("Event loop ProcessCallbacks() returned code: " + Interop.tobii_error_message(res) + ". Event loop will exit.");
                                throw InternalApiHelper.TobiiApiExceptionToEyeXInternalException(new TobiiApiException(res));
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs even when the loop throws, so a DisposeEyeTracker waiting on this event
                // always wakes up.
                _messagePumpRunning.Set();
            }
        }

        /// <summary>
        /// Retries a reconnect every 500 ms while the loop is still meant to run and the result
        /// stays a connection failure, then returns the last result; other errors pass through
        /// unchanged. For example, two failures then success gives about one second of sleeping and
        /// NO_ERROR, so the loop continues. A stop request during the retries returns the
        /// connection failure, so RunEventLoop then exits by throwing.
        /// </summary>
        private tobii_error_t TryReconnectOnConnectionFailures(IntPtr device, tobii_error_t previousError)
        {
            switch (previousError)
            {
                case tobii_error_t.TOBII_ERROR_CONNECTION_FAILED:
                case tobii_error_t.TOBII_ERROR_CONNECTION_FAILED_DRIVER:
                    previousError.LogDebug("Event loop ProcessCallbacks() returned connection failed, will try to reconnect...");
                    tobii_error_t retry = Interop.tobii_device_reconnect(device);
                    while (_processCallbacks && (retry == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED || retry == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED_DRIVER))
                    {
                        Thread.Sleep(500);
                        retry = Interop.tobii_device_reconnect(device);
                    }
                    return retry;
            }

            return previousError;
        }

        /// <summary>
        /// Only clears the flag and does not wait; the loop notices once its current wait returns,
        /// and callers that must wait for the exit use DisposeEyeTracker.
        /// </summary>
        public void BreakEventLoop()
        {
            _processCallbacks = false;
        }

        /// <summary>
        /// Failures are logged and never thrown, so callers get no result from this method.
        /// </summary>
        public void ActivateWakeOnGaze()
        {
            try
            {
                var error = tobii_remote_wake_activate(EyeTracker.Context);
                if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    this.LogWarning("Activate wake on gaze failed with error message " + Interop.tobii_error_message(error));
                }
                else
                {
                    this.LogInfo("Successfully activated wake on gaze.");
                }
            }
            catch (TobiiApiException e)
            {
                this.LogWarning("Activate wake on gaze failed with errorcode " + e.ResultCode, e);
            }
            catch (Exception e)
            {
                this.LogWarning("Activate wake on gaze failed", e);
            }
        }

        /// <summary>
        /// Like ActivateWakeOnGaze, every failure is logged rather than returned.
        /// </summary>
        public void DeactivateWakeOnGaze()
        {
            try
            {
                var error = tobii_remote_wake_deactivate(EyeTracker.Context);
                if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    this.LogWarning("Deactivate wake on gaze failed with error message " + Interop.tobii_error_message(error));
                }
                else
                {
                    this.LogInfo("Successfully deactivated wake on gaze.");
                }
            }
            catch (EyeXInternalException e)
            {
                this.LogWarning("Deactivate wake on gaze failed with errorcode " + e.ResultCode, e);
            }
            catch (Exception e)
            {
                this.LogWarning("Deactivate wake on gaze failed", e);
            }
        }

        /// <summary>
        /// Passes the requested frequency straight to the device and maps the result.
        /// </summary>
        public EyeXInternalErrorCode SetFramerate(float framerate)
        {
            tobii_error_t er = Interop.tobii_set_output_frequency(EyeTracker.Context, framerate);

            return InternalApiHelper.ApiResultToEyeXInternalErrorCode(er);
        }

        /// <summary>
        /// A failed read is logged and returns Parallelogram3.Empty rather than throwing.
        /// </summary>
        public Parallelogram3 GetDisplayArea()
        {
            AssertEyeTrackerNotNull();

            tobii_display_area_t area;
            tobii_error_t result = Interop.tobii_get_display_area(EyeTracker.Context, out area);

            if(result != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                this.LogWarning("Failed to get display area from tracker due to: " + InternalApiHelper.ApiResultToEyeXInternalErrorCode(result));
                return Parallelogram3.Empty;
            }
            return area.ToParallelogram3();
        }

        /// <summary>
        /// Failures are only logged; nothing is returned or thrown.
        /// </summary>
        public void SetDisplayId(string displayId)
        {
            AssertEyeTrackerNotNull();

            tobii_error_t result = Interop.tobii_set_display_id(EyeTracker.Context, displayId);

            if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                this.LogWarning("Failed to set display id due to: " + InternalApiHelper.ApiResultToEyeXInternalErrorCode(result));
            }
        }

        /// <summary>
        /// A failed read logs a warning and returns whatever DisplayId.Parse makes of an empty
        /// string.
        /// </summary>
        public DisplayId GetDisplayId()
        {
            AssertEyeTrackerNotNull();

            string displayId;
            tobii_error_t result = Interop.tobii_get_display_id(EyeTracker.Context, out displayId);

            if (result == tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                return DisplayId.Parse(displayId);
            }

            this.LogWarning("Failed to get display id from tracker due to: " + InternalApiHelper.ApiResultToEyeXInternalErrorCode(result));
            return DisplayId.Parse(String.Empty);
        }

        /// <summary>
        /// Reads the current area first and skips the write when the bottom-left, top-left and
        /// top-right corners all match within a tolerance of 0.1; these three corners fully define
        /// a parallelogram.
        /// </summary>
        public EyeXInternalErrorCode SetDisplayArea(Parallelogram3 displayArea)
        {
            AssertEyeTrackerNotNull();

            try
            {
                this.LogDebug($"Write explicit display area to eye tracker: Top Left: {displayArea.TopLeft}, Top Right: {displayArea.TopRight}, BottomLeft: {displayArea.BottomLeft}");
                
                // if area to write really equals area the tracker already has then don't write.
                tobii_display_area_t deviceArea;
                Interop.tobii_get_display_area(EyeTracker.Context, out deviceArea);
                if (displayArea.BottomLeft.Equals(deviceArea.bottom_left_mm_xyz.ToVector3(), 0.1) && 
                    displayArea.TopLeft.Equals(deviceArea.top_left_mm_xyz.ToVector3(), 0.1) &&
                    displayArea.TopRight.Equals(deviceArea.top_right_mm_xyz.ToVector3(), 0.1))
                    return EyeXInternalErrorCode.NoError;

                // Only reached when at least one corner differs, and the device result is mapped
                // directly.
                tobii_display_area_t area = displayArea.ToStreamEngineDisplayArea();
                return InternalApiHelper.ApiResultToEyeXInternalErrorCode(Interop.tobii_set_display_area(EyeTracker.Context, ref area));
            }
            catch (TobiiApiException e)
            {
                this.LogInfo($"Set display area failed with error ({e.ResultCode})");
                return InternalApiHelper.ApiResultToEyeXInternalErrorCode(e.ResultCode);
            }
            catch (Exception)
            {
                this.LogInfo("Set display area failed with unknown error");
                return EyeXInternalErrorCode.UnknownError;
            }
        }

        /// <summary>
        /// An ArgumentException from the conversion, raised for a value the device API cannot
        /// express, is reported as NotSupported.
        /// </summary>
        public EyeXInternalErrorCode SetTrackedEyes(TrackedEyes trackedEyes)
        {
            try
            {
                tobii_enabled_eye_t enabledEye = InternalApiHelper.TrackedEyesToEnabledEye(trackedEyes);
                return InternalApiHelper.ApiResultToEyeXInternalErrorCode(Interop.tobii_set_enabled_eye(EyeTracker.Context, enabledEye));
            }
            catch (ArgumentException)
            {
                // Not supported
                return EyeXInternalErrorCode.NotSupported;
            }
        }

        /// <summary>
        /// Presence is always listed; gaze and head pose are added only when the device reports
        /// them, and a failing query throws EyeXInternalException. For example, gaze supported and
        /// head pose not gives [Presence, Gaze].
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<StreamTypeId> GetSupportedStreamTypes()
        {
            AssertEyeTrackerNotNull();

            var ret = new System.Collections.Generic.List<StreamTypeId>();
            ret.Add(StreamTypeId.Presence);

            var gazeSupported = false;

            var apiResult = InternalApiHelper.ApiResultToEyeXInternalErrorCode(
                Interop.tobii_stream_supported(EyeTracker.Context, tobii_stream_t.TOBII_STREAM_GAZE_DATA,
                    out gazeSupported));
            if (apiResult != EyeXInternalErrorCode.NoError)
                throw new EyeXInternalException(apiResult);
            if (gazeSupported)
                ret.Add(StreamTypeId.Gaze);

            var headPoseSupported = false;

            apiResult = InternalApiHelper.ApiResultToEyeXInternalErrorCode(
                Interop.tobii_stream_supported(EyeTracker.Context, tobii_stream_t.TOBII_STREAM_HEAD_POSE,
                    out headPoseSupported));
            if (apiResult != EyeXInternalErrorCode.NoError)
                throw new EyeXInternalException(apiResult);
            if (headPoseSupported)
                ret.Add(StreamTypeId.HeadPose);

            return ret;
        }

        /// <summary>
        /// A failed read and an empty platform type both return string.Empty, which IntegrationType
        /// uses to decide the integration type.
        /// </summary>
        public string GetPlatformType()
        {
            AssertEyeTrackerNotNull();

            InternalInterop.tobii_device_info_internal_t deviceInfoInternal;
            tobii_error_t error = InternalInterop.tobii_get_device_info_internal(EyeTracker.Context, out deviceInfoInternal);
            if (error != tobii_error_t.TOBII_ERROR_NO_ERROR || string.IsNullOrEmpty(deviceInfoInternal.platform_type))
            {
                this.LogInfo("Could not read property platformtype of tracker: " + error);
                return string.Empty;
            }

            return deviceInfoInternal.platform_type;
        }

        /// <summary>
        /// Returns null when the geometry cannot be read; otherwise both offsets are copied into
        /// Vector3 values component by component.
        /// </summary>
        public EyetrackerMountingGeometry GetMountingGeometry()
        {
            tobii_geometry_mounting_t mountingGeometry;
            var result = InternalApiHelper.ApiResultToEyeXInternalErrorCode(Interop.tobii_get_geometry_mounting(EyeTracker.Context, out mountingGeometry));
            if (result != EyeXInternalErrorCode.NoError)
            {
                return null;
            }

            return new EyetrackerMountingGeometry(mountingGeometry.guides, mountingGeometry.width_mm, mountingGeometry.angle_deg, new Vector3(mountingGeometry.external_offset_mm_xyz.x, mountingGeometry.external_offset_mm_xyz.y, mountingGeometry.external_offset_mm_xyz.z), new Vector3(mountingGeometry.internal_offset_mm_xyz.x, mountingGeometry.internal_offset_mm_xyz.y, mountingGeometry.internal_offset_mm_xyz.z));
        }

        #endregion //IDevice

        /// <summary>
        /// Queries the same capability as IsPeripheral, but throws for a missing device instead of
        /// returning true.
        /// </summary>
        public bool IsXConfigWritable
        {
            get
            {
                AssertEyeTrackerNotNull();

                bool capabilitySupported;
                var apiResult = Interop.tobii_capability_supported(EyeTracker.Context, tobii_capability_t.TOBII_CAPABILITY_DISPLAY_AREA_WRITABLE, out capabilitySupported);
                if (apiResult != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    throw new InvalidOperationException("IsXConfigWritable failed with errorcode " + apiResult);
                }
                return capabilitySupported;
            }        
        }

        /// <summary>
        /// Checked in order: the helper's category, then a writable display area (Display), then an
        /// empty platform type (REX only for the named controller model, otherwise None), and
        /// finally a non-empty platform type (REX). For example, an uncategorized, non-writable
        /// tracker with a platform type set yields REX.
        /// </summary>
        public EyeTrackerIntegrationType IntegrationType
        {
            get
            {
                AssertEyeTrackerNotNull();

                var integrationType= IntegrationTypeHelper.GetIntegrationTypeForDevice(this.EyeTracker);

                if (integrationType != EyeTrackerIntegrationType.None)
                    return integrationType;

                // Fallback on unmigrated logic
                if (IsXConfigWritable)
                    return EyeTrackerIntegrationType.Display; // Uncategorized trackers with a writable display area are categorized as display

                // Trackers uncategorized with empty platformtype is always embedded
                string platformType = GetPlatformType();
                if (string.IsNullOrEmpty(platformType))
                {
                    if (this.EyeTracker.GetDeviceInfo().model == "EyeX_Controller")
                        return EyeTrackerIntegrationType.REX;

                    return EyeTrackerIntegrationType.None;
                }

                // Trackers uncategorized with nonempty platformtype is tethered
                return EyeTrackerIntegrationType.REX; 
            }
        }

        //Not all trackers have a subplatformtype
        public string SubplatformType
        {
            get
            {
                AssertEyeTrackerNotNull();

                InternalInterop.tobii_device_info_internal_t deviceInfoInternal;
                tobii_error_t error = InternalInterop.tobii_get_device_info_internal(EyeTracker.Context, out deviceInfoInternal);
                if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    this.LogWarning("Could not read property subplatformtype of tracker: " + error);
                    return "";
                }

                return deviceInfoInternal.subplatform_type;
            }
        }

        /// <summary>
        /// Threshold that separates an ordinary OPERATION_FAILED from a calibration timeout.
        /// </summary>
        private static readonly TimeSpan _calibrationTimeoutDuration = TimeSpan.FromSeconds(4.0);

        /// <summary>
        /// An OPERATION_FAILED result returned in under four seconds is mapped as usual; the same
        /// result after four seconds or more becomes CalibrationTimeout. For example, a failure
        /// after 5.2 s gives CalibrationTimeout, while one after 1 s gives the mapped
        /// OPERATION_FAILED code.
        /// </summary>
        public EyeXInternalErrorCode SetCalibration(UserCalibrationData userCalibration)
        {
            AssertEyeTrackerNotNull();

            try
            {
                var timestampBefore = _timeProvider.Timestamp;
                var res = Interop.tobii_calibration_apply(EyeTracker.Context, userCalibration.Data);
                var elapsed = _timeProvider.Timestamp - timestampBefore;
                this.LogDebug($"Calibration took {elapsed.TotalSeconds} seconds");

                if (res == tobii_error_t.TOBII_ERROR_OPERATION_FAILED && elapsed < _calibrationTimeoutDuration)
                {
                    return InternalApiHelper.ApiResultToEyeXInternalErrorCode(res);
                }

                if (res == tobii_error_t.TOBII_ERROR_OPERATION_FAILED)
                {
                    this.LogInfo($"Calibration took {elapsed.TotalSeconds} seconds");
                    return EyeXInternalErrorCode.CalibrationTimeout;
                }

                return InternalApiHelper.ApiResultToEyeXInternalErrorCode(res);
            }
            catch (TobiiConfigurationException e)
            {
                this.LogInfo($"Get Calibration from configuration provider failed with status ({e.ConfigurationStatus})");
                return ConfigurationStatusToErrorCode(e.ConfigurationStatus);
            }
            catch (TobiiApiException e)
            {
                this.LogInfo($"Set Calibration failed with error ({e.ResultCode})");
                return InternalApiHelper.ApiResultToEyeXInternalErrorCode(e.ResultCode);
            }
            catch (Exception)
            {
                this.LogInfo("Set Calibration failed with unknown error");
                return EyeXInternalErrorCode.UnknownError;
            }
        }

        #region private

        /// <summary>
        /// The device is disposed first because DisposeEyeTracker waits on the event, which must
        /// therefore still exist.
        /// </summary>
        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                DisposeEyeTracker();
                _messagePumpRunning.Dispose();
            }
        }

        /// <summary>
        /// Forwards each device notification to NotificationData listeners.
        /// </summary>
        private void NotificationCallback(ref tobii_notification_t notification, IntPtr userData)
        {
            NotificationData?.Raise(this, new NotificationEventArgs(notification));
        }

        /// <summary>
        /// Forwards display id changes reported by the subscription made in Connect.
        /// </summary>
        private void DisplayIdCallback(string displayId, IntPtr userData)
        {
            DisplayIdData?.Raise(this, displayId);
        }

        /// <summary>
        /// Warns when consecutive system timestamps differ by more than 2000000 in either
        /// direction, then moves the baseline forward and still raises the event. For example,
        /// 10,000,000 followed by 12,500,000 differs by 2,500,000 and logs a warning.
        /// </summary>
        private void GazeDataCallback(ref tobii_gaze_data_t gazeData, IntPtr userData)
        {
            if (!_hasInitialTimestamp)
            {
                _previousSystemTimestampUs = gazeData.timestamp_system_us;
                _hasInitialTimestamp = true;
            }
            else
            {
                if (Math.Abs(gazeData.timestamp_system_us - _previousSystemTimestampUs) > 2000000)
                {
                    this.LogWarning($"Large timestamp change detected: currentTimestamp={gazeData.timestamp_system_us}, previousTimestamp={_previousSystemTimestampUs}");
                }
                _previousSystemTimestampUs = gazeData.timestamp_system_us;
            }
            GazeData?.Raise(this, new GazeEventArgs(gazeData));
        }

        /// <summary>
        /// Records the timestamp before raising the event, so StopPresenceTracking can stamp its
        /// final sample after it.
        /// </summary>
        private void PresenceDataCallback(tobii_user_presence_status_t status, long timestampus, IntPtr userData)
        {
            _previousPresenceTimestampUs = timestampus;
            PresenceData?.Raise(this, new RawPresenceData(InternalApiHelper.UserPresenceStatusToPresenceStatus(status), timestampus));
        }

        private void HeadPoseCallback(ref tobii_head_pose_t headPose, IntPtr userData)
        {
            HeadPoseData?.Raise(this, new HeadPoseEventArgs(headPose));
        }

        /// <summary>
        /// Any status not listed maps to UnknownError.
        /// </summary>
        private static EyeXInternalErrorCode ConfigurationStatusToErrorCode(ConfigurationStatus configurationStatus)
        {
            switch (configurationStatus)
            {
                case ConfigurationStatus.Ok:
                    return EyeXInternalErrorCode.NoError;
                case ConfigurationStatus.ConfigurationIncomplete:
                    return EyeXInternalErrorCode.ConfigIncomplete;
                case ConfigurationStatus.UserProfileNotSet:
                    return EyeXInternalErrorCode.ConfigUserProfileNotSet;
                case ConfigurationStatus.InvalidMonitor:
                    return EyeXInternalErrorCode.ConfigInvalidMonitor;
                case ConfigurationStatus.CalibrationNotDone:
                    return EyeXInternalErrorCode.ConfigNoCalibration;
                case ConfigurationStatus.MonitorNotAvailable:
                    return EyeXInternalErrorCode.TrackedMonitorNotAvailableForBuiltInTracker;
                default:
                    return EyeXInternalErrorCode.UnknownError;
            }
        }

        /// <summary>
        /// Does nothing without a device. Otherwise it clears the loop flag and blocks until the
        /// running loop exits, then disposes the device and sets EyeTracker to null, which makes
        /// later AssertEyeTrackerNotNull calls throw.
        /// </summary>
        private void DisposeEyeTracker()
        {
            if (this.EyeTracker != null)
            {
                this.LogDebug("DisposeEyeTracker - start");

                _processCallbacks = false;
                _messagePumpRunning.WaitOne();

                this.EyeTracker.Dispose();
                this.EyeTracker = null;
                this.LogDebug("DisposeEyeTracker - end");
            }
        }

        /// <summary>
        /// Guards calls that need an open device; it throws InvalidOperationException before
        /// Connect succeeds or after disposal.
        /// </summary>
        private void AssertEyeTrackerNotNull()
        {
            if (this.EyeTracker == null)
            {
                throw new InvalidOperationException("eye tracker is disposed");
            }
        }

        #endregion //private
    }
}
