/*
 * Owns the native Stream Engine API context. The constructor creates it, installing a log callback
 * that forwards native messages to this library's logger. Create opens a licensed device on that
 * context for a URI and wraps it in Device, and Dispose destroys the context. Init, Create and
 * Terminate all take one lock, so creation and teardown cannot interleave.
 */
using System;
using System.Collections.Generic;
using Tobii.StreamEngine;
using static Tobii.StreamEngine.Interop;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Tech.NETCommon.TrackingDevice
{
    internal class DeviceFactory : IDeviceFactory
    {
        private readonly ILicenseProvider _license;
        private readonly IUserNameProvider _userNameProvider;

        /// <summary>
        /// Held in a field so the managed delegate passed to native code stays referenced, and so
        /// is not garbage-collected, while the API context exists.
        /// </summary>
        private readonly tobii_log_func_t _logCallback;
        private tobii_custom_log_t _logFunction;

        private readonly object _lock;

        public nint Context { get; private set; }

        public DeviceFactory(ILicenseProvider license, IUserNameProvider userNameProvider)
        {
            _license = license;
            _userNameProvider = userNameProvider;
            _logCallback = LogCallback;
            _lock = new object();
            Init();
        }

        private void Init()
        {
            lock (_lock)
            {
                _logFunction = new tobii_custom_log_t { log_func = _logCallback };
                // On failure the context is set to zero, so Terminate skips the native destroy.
                // Create still passes that zero context on to the native device call.
                var resultApi = Interop.tobii_api_create(out nint apiContext, _logFunction);
                if (resultApi != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    this.LogWarning($"Stream Engine native: tobii_api_create failed with {resultApi}");
                    apiContext = IntPtr.Zero;
                }
                Context = apiContext;
            }
        }

        /// <summary>
        /// Destroys the context at most once, because it is reset to zero afterwards and a second
        /// Dispose finds nothing to destroy.
        /// </summary>
        private void Terminate()
        {
            lock (_lock)
            {
                if (Context != IntPtr.Zero)
                {
                    Interop.tobii_api_destroy(Context);
                }

                Context = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Returns null for a null or empty URI and for any native error, without logging. On
        /// success the new handle goes to a Device, which the caller owns and disposes. The
        /// optional list is passed straight through to the native device-create call.
        /// </summary>
        public IDevice Create(Uri uri, List<tobii_license_validation_result_t> licenseResults = null)
        {
            if (string.IsNullOrEmpty(uri?.OriginalString))
            {
                return null;
            }

            lock (_lock)
            {
                var result = Interop.tobii_device_create_ex(Context, uri.OriginalString, tobii_field_of_use_t.INTERACTIVE, new[] { _license.Key }, licenseResults, out nint device);
                if (result == tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    return new Device(uri, device, _userNameProvider);
                }
            }

            return null;
        }

        /// <summary>
        /// Error and warning messages are logged as warnings and info as info. Debug, trace and any
        /// other level are dropped.
        /// </summary>
        private void LogCallback(nint logContext, tobii_log_level_t level, string text)
        {
            switch (level)
            {
                // Warnings and errors
                case tobii_log_level_t.TOBII_LOG_LEVEL_ERROR:
                case tobii_log_level_t.TOBII_LOG_LEVEL_WARN:
                    this.LogWarning($"Stream Engine native: [{level}] {text}");
                    break;
                // Info
                case tobii_log_level_t.TOBII_LOG_LEVEL_INFO:
                    this.LogInfo($"Stream Engine native: [{level}] {text}");
                    break;
                // Debug and trace
                case tobii_log_level_t.TOBII_LOG_LEVEL_DEBUG:
                case tobii_log_level_t.TOBII_LOG_LEVEL_TRACE:
                    break;
            }
        }

        public void Dispose()
        {
            Terminate();
        }
    }
}
