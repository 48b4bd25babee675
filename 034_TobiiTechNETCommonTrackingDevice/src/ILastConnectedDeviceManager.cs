/*
 * Tracks the Uri of the last connected device. UpdateLastConnectedDevice takes a list of
 * discovered devices, Reset takes a Uri, and Changed carries the new Uri.
 */
using System;
using System.Collections.Generic;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;

namespace Tobii.Tech.NETCommon.TrackingDevice
{
    public interface ILastConnectedDeviceManager
    {
        Uri Device { get; }
        event EventHandler<Uri> Changed;
        void UpdateLastConnectedDevice(List<DiscoveredDevice> devices);
        void Reset(Uri uri);
    }
}
