/*
 * Finds the driver's device path, keeping the most recent lookup error.
 */
using System;

namespace Tobii.EyeX.Interaction.PtpDriverClient
{
    public interface IPtpDeviceNameService
    {
        Exception LastError { get; }
        bool TryGetDeviceName(out string deviceName);
    }
}
