/*
 * Contract for a settable, startable DeviceState source that raises DeviceStateChanged.
 */
using System;

namespace Tobii.EyeX.EyeTracking
{
    public interface IDeviceStatusProvider : IDisposable
    {
        event EventHandler<DeviceState> DeviceStateChanged;

        DeviceState DeviceState { get; set; }

        void Start();

        void Stop();
    }
}
