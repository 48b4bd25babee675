/*
 * Declares a device watcher with a change event, a connected-device collection, async start, stop
 * and an async scan that stores the first tracker.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tobii.Tech.NETCommon.UWP
{
    public interface ITobiiDeviceWatcher
    {
        event Action ConnectedDevicesChanged;

        ICollection<TobiiDeviceInformation> ConnectedDevices { get; }

        Task ScanForAndStoreFirstEverConnectedTrackerAsync();

        Task StartAsync();

        void Stop();
    }
}
