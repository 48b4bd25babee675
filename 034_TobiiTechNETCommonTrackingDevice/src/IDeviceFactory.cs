/*
 * Internal contract that exposes a native context pointer and builds a device for a URI. The
 * license validation results argument defaults to null.
 */
using System;
using System.Collections.Generic;
using Tobii.StreamEngine;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Tech.NETCommon.TrackingDevice
{
    internal interface IDeviceFactory
    {
        IntPtr Context { get; }
        IDevice Create(Uri uri, List<tobii_license_validation_result_t> licenseResults = null);
    }
}
