using System;
using System.Collections.Generic;
using Tobii.Experience.Streaming.DeviceAdapter.Device;

namespace Tobii.Experience.Streaming.DeviceAdapter.Util
{
    /// <summary>
    /// Opens the device at an address; the licence results tell how each licence key was taken.
    /// </summary>
    public interface IDeviceFactory
    {
        ResultCode Create(Uri uri, out IInternalDevice internalDevice, List<SEC_LicenseValidationResult> licenseResults = null);
    }

    /// <summary>
    /// The name of the user whose face id profile is used; Changed is raised when it changes.
    /// </summary>
    public interface IUserNameProvider
    {
        event EventHandler Changed;
        string UserName { get; }
    }
}
