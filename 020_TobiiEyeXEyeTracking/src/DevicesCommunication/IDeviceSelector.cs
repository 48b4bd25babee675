/*
 * Declares a disposable source of DeviceUriAvailable events, driven through Start, Stop and
 * Refresh.
 */
using System;

namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    public interface IDeviceSelector : IDisposable
    {
        event EventHandler<DeviceEventArgs> DeviceUriAvailable;

        void Start();
        void Stop();
        void Refresh();
    }
}
