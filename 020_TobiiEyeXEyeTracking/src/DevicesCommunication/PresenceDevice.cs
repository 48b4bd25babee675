/*
 * Wraps a Stream Engine eye tracker created from a URI and exposes its user presence and
 * notifications as events. Connect creates the tracker and the ManualResetEvent that Dispose uses
 * to wait for RunEventLoop; StartTracking and StopTracking attach and detach the presence
 * callback. Callbacks are delivered only while some thread runs RunEventLoop, which pumps the
 * tracker until BreakEventLoop, Dispose or a processing error stops it. Tracker failures in
 * Connect and the tracking calls come back as EyeXInternalErrorCode values, while power-save
 * failures are only logged.
 */
using System;
using System.Threading;
using System.Management;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.EyeX.Common.Extensions;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common.Usb;
using Tobii.EyeX.Config;
using Tobii.StreamEngine;
using Tobii.StreamEngine.Net;

using StreamEngineNet = Tobii.StreamEngine.Net;

namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    internal sealed class PresenceDevice : DisposableBase, IPresenceDevice
	{
	    /// <summary>
	    /// Null before Connect and after Dispose; the tracking calls and IntegrationType throw
	    /// InvalidOperationException while it is null.
	    /// </summary>
	    private StreamEngineNet.IEyeTracker _presenceDevice;
        private readonly string _url;
	    /// <summary>
	    /// Loop flag read by RunEventLoop and cleared by BreakEventLoop and Dispose.
	    /// </summary>
	    private bool _processCallbacks;
	    /// <summary>
	    /// Signalled whenever no event loop is running; RunEventLoop resets it on entry and sets it
	    /// on exit.
	    /// </summary>
	    private ManualResetEvent _messagePumpRunning;
        private IStreamEngineEyeTrackerFactory _streamEngineEyeTrackerFactory;

        public PresenceDevice(Uri uri) : this(uri, DefaultStreamEngineEyeTrackerFactory.Instance)
	    {
	    }

        public PresenceDevice(Uri uri, IStreamEngineEyeTrackerFactory streamEngineEyeTrackerFactory)
        {
            if (uri == null)
                throw new ArgumentNullException("url");

            // Drops one trailing slash, so a URI whose string ends in "/" is stored without it and
            // Connect rebuilds the Uri from the trimmed text.
            var urlStr = uri.ToString();
            if (urlStr.EndsWith("/"))
                urlStr = urlStr.Substring(0, urlStr.Length - 1);
            _url = urlStr;

            _streamEngineEyeTrackerFactory = streamEngineEyeTrackerFactory;
        }

        public StreamEngineNet.IEyeTracker Device
        {
            get { return _presenceDevice; }
        }

        /// <summary>
        /// Do we have write permissions to the XConfig file?
        /// </summary>
        public bool IsXConfigWritable
        {
            get
            {
                // With no tracker the answer is true; otherwise the tracker's
                // display-area-writable capability decides.
                if (_presenceDevice == null) return true;

                bool isWritable;
                Interop.tobii_capability_supported(_presenceDevice.Context, tobii_capability_t.TOBII_CAPABILITY_DISPLAY_AREA_WRITABLE, out isWritable);
                return isWritable;
            }
        }

        public EyeTrackerIntegrationType IntegrationType
        {
            get
            {
                if (_presenceDevice == null)
                    throw new InvalidOperationException("Eye tracker has been disposed!");

                var integrationType = IntegrationTypeHelper.GetIntegrationTypeForDevice(_presenceDevice);
                // When the helper cannot tell, a writable display area means Display and a
                // read-only one means Glasses.
                if (integrationType == EyeTrackerIntegrationType.Undefined)
                {
                    integrationType = IsXConfigWritable
                        ? EyeTrackerIntegrationType.Display
                        : EyeTrackerIntegrationType.Glasses;
                }
                return integrationType;
            }
        }

        public event EventHandler<RawPresenceData> PresenceData;
        public event EventHandler<tobii_notification_t> NotificationData;

	    public EyeXInternalErrorCode Connect()
	    {
	        try
	        {
	            // Created signalled, so a Dispose before any event loop has run does not wait.
	            _messagePumpRunning = new ManualResetEvent(true);
                _presenceDevice = _streamEngineEyeTrackerFactory.Create(new Uri(_url), 
                    new [] { StreamEngine.LicenseKeyHelper.GetLicenseKey() }, null);

                // Only notifications are attached here; presence data needs StartTracking.
                _presenceDevice.Notification += NotificationCallback;
	            return EyeXInternalErrorCode.NoError;
	        }
            catch (TobiiApiException apiException)
            {
                // Stream Engine failures are translated through their result code; any other
                // exception becomes UnknownError.
                return InternalApiHelper.ApiResultToEyeXInternalErrorCode(apiException.ResultCode);
            }
            catch (Exception)
            {
                return EyeXInternalErrorCode.UnknownError;
            }
        }

        private void NotificationCallback(ref tobii_notification_t notification, IntPtr userData)
        {
            NotificationData.Raise(this, notification);
        }

        public EyeXInternalErrorCode StartTracking()
        {
            if (_presenceDevice == null)
                throw new InvalidOperationException("Presence device has been disposed!");
            try
            {
                // Presence callbacks then fire on the thread running RunEventLoop, which wraps
                // each status and timestamp in RawPresenceData.
                _presenceDevice.UserPresence += PresenceDataCallback;
                return EyeXInternalErrorCode.NoError;
            }
            catch (TobiiApiException apiException)
            {
                return InternalApiHelper.ApiResultToEyeXInternalErrorCode(apiException.ResultCode);
            }
            catch (Exception)
            {
                return EyeXInternalErrorCode.UnknownError;
            }
        }

	    private void PresenceDataCallback(tobii_user_presence_status_t status, long timestampus, IntPtr userData)
	    {
	        PresenceData.Raise(this, new RawPresenceData(InternalApiHelper.UserPresenceStatusToPresenceStatus(status), timestampus));
	    }

	    public EyeXInternalErrorCode StopTracking()
	    {
            if (_presenceDevice == null)
                throw new InvalidOperationException("Presence device has been disposed!");
            try
            {
                _presenceDevice.UserPresence -= PresenceDataCallback;
                return EyeXInternalErrorCode.NoError;
            }
            catch (TobiiApiException apiException)
            {
                return InternalApiHelper.ApiResultToEyeXInternalErrorCode(apiException.ResultCode);
            }
            catch (Exception)
            {
                return EyeXInternalErrorCode.UnknownError;
            }
        }

        public void RunEventLoop()
        {
            try
            {
                _processCallbacks = true;
                // Reset before looping so a concurrent Dispose waits until this loop has left.
                _messagePumpRunning.Reset();
                while (_processCallbacks)
                {
                    // Waits for tracker activity; BreakEventLoop takes effect only after this wait
                    // returns.
                    Interop.WaitForCallbacks(_presenceDevice.Context);
                    // Rechecked after the wait so callbacks are not processed once a break or
                    // Dispose has been requested.
                    if (_processCallbacks)
                    {
                        var error = _presenceDevice.ProcessCallbacks();
                        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
                        {
                            // The flag is cleared before throwing so the loop counts as stopped;
                            // the finally block still sets the event.
                            _processCallbacks = false;
                            throw InternalApiHelper.TobiiApiExceptionToEyeXInternalException(new TobiiApiException(error));
                        }
                    }
                    // Yields for about a millisecond between iterations.
                    Thread.Sleep(1);
                }
            }
            finally
            {
                _messagePumpRunning.Set();
            }
        }

        public void BreakEventLoop()
        {
            // Only clears the flag; the running loop ends after its current wait.
            _processCallbacks = false;
        }

	    /// <summary>
	    /// Any failure, error code or exception, is logged and swallowed, so callers cannot tell
	    /// whether power save changed; DeactivatePowerSave behaves the same.
	    /// </summary>
	    public void ActivatePowerSave()
	    {
            try
            {
                var error = InternalInterop.PowerSaveActivate(_presenceDevice.Context);
                if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    this.LogWarning("Activate powersave failed with errorcode " + error);
                }
                else
                {
                    this.LogInfo("Successfully activated power save.");
                }
            }
            catch (TobiiApiException apiException)
            {
                this.LogWarning("Activate powersave failed with errorcode " + apiException.ResultCode + ", message: " + apiException.Message);
            }
            catch (Exception e)
            {
                this.LogWarning("Activate powersave failed with exception message: " + e.Message);
            }
        }

	    public void DeactivatePowerSave()
	    {
            try
            {
                var error = InternalInterop.PowerSaveDeactivate(_presenceDevice.Context);
                if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    this.LogWarning("Deactivate powersave failed with errorcode " + error);
                }
                else
                {
                    this.LogInfo("Successfully deactivated power save.");
                }
            }
            catch (TobiiApiException apiException)
            {
                this.LogWarning("Deactivate powersave failed with errorcode " + apiException.ResultCode + ", message: " + apiException.Message);
            }
            catch (Exception e)
            {
                this.LogWarning("Deactivate powersave failed with exception message: " + e.Message);
            }
        }

	    protected override void Dispose(bool disposeManaged)
		{
			// Order matters: stop the loop and wait for it before detaching callbacks and
			// disposing the tracker that the loop still uses.
			if (disposeManaged && _presenceDevice != null)
			{
				_processCallbacks = false;
                // No timeout here, so Dispose blocks until RunEventLoop's finally sets the event.
                _messagePumpRunning.WaitOne(); // Wait for event loop to stop

				_presenceDevice.UserPresence -= PresenceDataCallback;
                _presenceDevice.Notification -= NotificationCallback;

                _presenceDevice.Dispose();
				_presenceDevice = null;
			}
			// The event is disposed even when no tracker exists, as after a Connect whose tracker
			// creation threw.
			if (disposeManaged && _messagePumpRunning != null)
			{
				_messagePumpRunning.Dispose();
				_messagePumpRunning = null;
			}
		}
    }
}
