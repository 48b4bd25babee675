/*
 * Owns one native Stream Engine API context and creates device wrappers from it. The constructor
 * creates the context through CreateAPI and routes native log messages into LogCallback.
 * EnumerateLocalDeviceUrls and CreateDevice both pass the _api handle to Interop, so they must be
 * called after construction and before Dispose, which destroys that handle. Native tobii_error_t
 * results are converted with ToResultCode before they are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Experience.Streaming.DeviceAdapter.Device.Extensions;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.StreamEngine;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
    public sealed class StreamEngineWrapperFactory : IStreamEngineWrapperFactory
    {
        IntPtr _api;
        /// <summary>
        /// Kept in a field so that the CustomLog whose LogFunction is handed to the native API
        /// stays referenced for as long as the factory exists, not only during CreateAPI.
        /// </summary>
        CustomLog _logFunction;
        private readonly ICallerFactory _callerFactory;

        public StreamEngineWrapperFactory(ICallerFactory callerFactory)
        {
            _callerFactory = callerFactory;
            CreateAPI();
        }

        public ResultCode EnumerateLocalDeviceUrls(out List<string> deviceUrls)
        {
            var ret = Interop.tobii_enumerate_local_device_urls(_api, out deviceUrls);
            return ret.ToResultCode();
        }

        public ResultCode CreateDevice(string url, SEC_FieldOfUse fieldOfUse, string[] licenseKeys, List<SEC_LicenseValidationResult> licenseResults, out IStreamEngineWrapper wrapper)
        {
            // Native license results are collected here, converted, and then appended to the
            // caller's licenseResults, which must be non-null and keeps any entries it already
            // has.
            var licenseResultsOnPlatform = new List<Tobii.StreamEngine.tobii_license_validation_result_t>();

            IntPtr device;
            var res = Interop.tobii_device_create_ex(_api, url, fieldOfUse.to_tobii_field_of_use_t(), licenseKeys, licenseResultsOnPlatform, out device);

            licenseResults.AddRange(licenseResultsOnPlatform.Select(r => r.ToLicenseValidationResult()));

            // The wrapper is built from the returned device handle whatever res holds, so callers
            // should check the returned code before they use it.
            wrapper = new StreamEngineWrapper(device, _callerFactory);
            return res.ToResultCode();
        }

        private ResultCode CreateAPI()
        {
            _logFunction = new CustomLog(LogCallback);
            return Interop.tobii_api_create(out _api, _logFunction.LogFunction).ToResultCode();
        }

        private ResultCode DestroyAPI()
        {
            return Interop.tobii_api_destroy(_api).ToResultCode();
        }

        /// <summary>
        /// Error and Warning share the warning path and Info goes to the info path; a level that
        /// matches no case is dropped.
        /// </summary>
        private void LogCallback(SEC_LogLevel level, String text)
        {
            switch (level)
            {
                case SEC_LogLevel.Error:
                case SEC_LogLevel.Warning:
                    LogWarning($"Stream Engine native: [{level}] {text}");
                    break;
                case SEC_LogLevel.Info:
                    LogInfo($"Stream Engine native: [{level}] {text}");
                    break;
            }
        }

        private void LogInfo(string s)
        {
        }

        private void LogWarning(string s)
        {
        }

        private void LogDebug(string s)
        {
        }

        public void Dispose()
        {
            DestroyAPI();
            // Clears the handle after destruction so it no longer refers to the destroyed context.
            _api = IntPtr.Zero;
        }
    }
}
