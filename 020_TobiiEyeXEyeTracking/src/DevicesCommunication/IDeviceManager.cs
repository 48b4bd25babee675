/*
 * Contract for a disposable device watcher that is started, stopped and reset, and raises
 * DeviceAvailabilityChanged.
 */
namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    using System;

    public interface IDeviceManager : IDisposable
    {
        event EventHandler<DeviceChangeEventArgs> DeviceAvailabilityChanged;

        bool Start();

        bool Stop();

        void Reset();
    }
}
