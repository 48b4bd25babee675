/*
 * Hands out command-interface subscriptions by type. It creates one shared calibration singleton
 * lazily on the first request and reuses it afterwards. Only Calibration is supported; other types
 * are logged and get null. A single lock serializes Subscribe, Dispose and the count query.
 */
using System;
using System.Collections.Generic;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;

namespace Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling
{
    internal class CommandInterfaceManager : ICommandInterfaceManager
    {
        private readonly IDevices _devices;
        private CalibrationSingletonSubscription _calibrationSingletonSubscription;

        private readonly object _lock = new object();

        public CommandInterfaceManager(IDevices devices)
        {
            _devices = devices;
        }

        public ICommandInterfaceSubscription Subscribe(CommandInterfaceType commandInterfaceType)
        {
            lock (_lock)
            {
                if (commandInterfaceType == CommandInterfaceType.Calibration)
                {
                    if (_calibrationSingletonSubscription == null)
                    {
                        _calibrationSingletonSubscription = new CalibrationSingletonSubscription(_devices);
                    }

                    // Can return null even though the singleton exists, when the device is missing
                    // or cannot calibrate.
                    return _calibrationSingletonSubscription?.Subscribe();
                }

                this.LogInfo($"Command subscription of type '{commandInterfaceType}' not supported");
            }

            return null;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                // Disposes the singleton, which in turn disposes each handle it still holds.
                _calibrationSingletonSubscription?.Dispose();
            }
        }

        public Dictionary<CommandInterfaceType, int> InterfacesSubscribed()
        {
            lock (_lock)
            {
                // Calibration appears only once the singleton exists, with its live handle count,
                // which may be 0. An empty dictionary means calibration was never requested.
                var ret = new Dictionary<CommandInterfaceType, int>();
                if (_calibrationSingletonSubscription != null)
                {
                    ret[CommandInterfaceType.Calibration] = _calibrationSingletonSubscription.SubscriptionCount;
                }

                return ret;
            }
        }
    }
}
