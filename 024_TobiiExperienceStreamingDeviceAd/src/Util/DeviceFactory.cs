/*
 * Turns a device URI into a connected device object through the Stream Engine wrapper factory,
 * passing the license key. Connection failures for that URI are reported through the Failed event,
 * both when creation fails to connect and later when a created device's connection fails.
 */
using System;
using System.Collections.Generic;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;
using Tobii.Experience.Streaming.Definitions;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Experience.Streaming.DeviceAdapter.Util
{

    /// <summary>
    /// DeviceFactory will try to create a device based on a URI passed by the client.
    /// </summary>
    internal class DeviceFactory : IDeviceFactory, IDeviceConnectionFailed
    {
        public event EventHandler<Uri> Failed;
        
        private readonly ILicenseProvider _license;
        private readonly IStreamEngineWrapperFactory _streamEngineWrapperFactory;
        private readonly ITimeProvider _timeProvider;
        private readonly IUserNameProvider _userNameProvider;
        private readonly bool _extendedCapabilitiesCheck;

        private readonly object _lock;

        public DeviceFactory(ILicenseProvider license, 
            IStreamEngineWrapperFactory streamEngineWrapperFactory, ITimeProvider timeProvider, 
            IUserNameProvider userNameProvider, bool extendedCapabilitiesCheck)
        {
            _license = license;
            _streamEngineWrapperFactory = streamEngineWrapperFactory;
            _timeProvider = timeProvider;
            _userNameProvider = userNameProvider;
            _extendedCapabilitiesCheck = extendedCapabilitiesCheck;

            _lock = new object();
        }

        /// <summary>
        /// For a null URI or an empty original string, returns InvalidParameter and leaves the
        /// device null. Otherwise returns the wrapper factory's result code, setting the device
        /// only when that code is OK.
        /// </summary>
        public ResultCode Create(Uri uri, out IInternalDevice internalDevice, List<SEC_LicenseValidationResult> licenseResults = null)
        {
            internalDevice = null;

            if (string.IsNullOrEmpty(uri?.OriginalString))
            {
                return ResultCode.InvalidParameter;
            }

            // When the caller gives no list, a local one is made so the wrapper factory always has
            // a list to fill; those results are then discarded.
            if (licenseResults == null)
                licenseResults = new List<SEC_LicenseValidationResult>();

            // Device creation is serialized per factory. Failed handlers for an immediate
            // connection failure also run while this lock is held.
            lock(_lock)
            {
                var result = _streamEngineWrapperFactory.CreateDevice(
                    uri.OriginalString, SEC_FieldOfUse.NoStoreOrTransfer, new[] { _license.Key }, 
                    licenseResults, out IStreamEngineWrapper thingy);

                if (result == ResultCode.OK)
                {
                    thingy.ConnectionFailed += (sender, args) =>
                    {
                        this.Failed?.Invoke(null, uri);
                    };
                    internalDevice = new Device.Device(thingy, uri, _timeProvider, _userNameProvider, _extendedCapabilitiesCheck);
                }
                else if (result == ResultCode.ConnectionFailed || result == ResultCode.ConnectionFailedDriver)
                {
                    // Only the two connection codes raise Failed; any other failure code is just
                    // returned.
                    this.Failed?.Invoke(null, uri);
                }

                return result;
            }
        }
    }
}
