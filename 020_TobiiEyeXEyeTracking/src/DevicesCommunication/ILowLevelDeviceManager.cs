/*
 * Contract for a disposable device enumerator that is started, stopped and reset, and raises
 * DeviceListChanged for each changed URL.
 */
namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    using System;

    public interface ILowLevelDeviceManager : IDisposable
    {
        event EventHandler<DeviceListChangedEventArgs> DeviceListChanged;

        bool Start();

        bool Stop();

        void Reset();
    }
}
