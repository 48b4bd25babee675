/*
 * Tracks which peripheral or external-display tracker was last connected, so device selection can
 * prefer it. UpdateLastConnectedDevice adopts such a device from a discovery list. SetDevice
 * records the device's Uri and timestamp and raises Changed. Reset sets a Uri and stamps the
 * current time without raising Changed.
 */
using System;
using System.Collections.Generic;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;
using Tobii.Tech.NETCommon.Timing;
using System.Linq;



namespace Tobii.Tech.NETCommon.TrackingDevice
{
    public sealed class LastConnectedDeviceManager : ILastConnectedDeviceManager
    {
        private readonly ITimeProvider _timeProvider;
        private MonotonicTimestamp _lastConnectedDeviceTimestamp;
        private readonly TimeSpan _timeSpanBetweenNewDevices = TimeSpan.FromSeconds(5.0);

        public LastConnectedDeviceManager(ITimeProvider timeProvider)
        {
            _timeProvider = timeProvider;
        }

        public void UpdateLastConnectedDevice(List<DiscoveredDevice> devices)
        {
            foreach (var device in devices.Where(device => device.IntegrationType == "Peripheral" || device.IntegrationType == "External_display"))
            {
                if (Device == null)
                {
                    SetDevice(device);
                }
                else
                {
                    // The whole update stops while the stored timestamp is five seconds old or
                    // less. With the last device stamped 3 s before now, the update returns. At 6
                    // s the next qualifying device replaces it, and that device's own timestamp
                    // becomes the reference.
                    if (_timeProvider.Timestamp - _lastConnectedDeviceTimestamp <= _timeSpanBetweenNewDevices)
                    {
                        return;
                    }

                    SetDevice(device);
                }
            }
        }


        public event EventHandler<Uri> Changed;

        public Uri Device { get; private set; }

        private void SetDevice(DiscoveredDevice device)
        {
            _lastConnectedDeviceTimestamp = device.Timestamp;
            Device = device.Uri;
            this.Changed?.Invoke(this, Device);
        }

        public void Reset(Uri uri)
        {
            Device = uri;
            _lastConnectedDeviceTimestamp = _timeProvider.Timestamp;
        }
    }
}
