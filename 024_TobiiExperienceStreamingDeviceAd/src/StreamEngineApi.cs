/*
 * Public entry point that assembles the device adapter. It creates device discovery, then a device
 * selection built on that discovery, then a StreamEngineAdapter that uses the selection, and it
 * exposes the adapter's devices, streams and command interfaces. Disposal runs in the reverse
 * order of construction.
 */
using System;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;
using Tobii.Experience.Streaming.DeviceAdapter.Util;
using Tobii.Experience.Streaming.Definitions;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Experience.Streaming.DeviceAdapter
{
    public class StreamEngineApi : IDevicesAndStreams, IDisposable
    {
        public IDevices Devices => _streamEngineAdapter.Devices;

        public IDeviceStreams DeviceStreams => _streamEngineAdapter.DeviceStreams;

        public Domain.Streams.ICommandInterfaces CommandInterfaces => _streamEngineAdapter.CommandInterfaces;

        private readonly StreamEngineAdapter _streamEngineAdapter;
        private readonly DeviceDiscovery _deviceDiscovery;
        private readonly IDeviceSelection _deviceSelection;

        public StreamEngineApi(
            ILicenseProvider licenseProvider,
            ITimerFactory timerFactory,
            IUserNameProvider userNameProvider,
            IStreamEngineWrapperFactory streamEngineWrapperFactory,
            bool extendedCapabilitiesCheck,
            IDeviceSelectionFactory customDeviceSelectionFactory = null)
        {
            _deviceDiscovery = new DeviceDiscovery(licenseProvider, timerFactory, userNameProvider, streamEngineWrapperFactory);
            // When a custom factory is given, it builds the selection from discovery. If the
            // argument is null or its Create returns null, the default selection is used.
            _deviceSelection = customDeviceSelectionFactory?.Create(_deviceDiscovery) ?? new DefaultDeviceSelection(_deviceDiscovery);
            _streamEngineAdapter = new StreamEngineAdapter(licenseProvider, timerFactory, userNameProvider, streamEngineWrapperFactory, _deviceSelection, extendedCapabilitiesCheck);
        }

        public void Dispose()
        {
            // The adapter goes first, then the selection, then discovery, so each part is disposed
            // before what it was built on.
            _streamEngineAdapter.Dispose();
            _deviceSelection.Dispose();
            _deviceDiscovery.Dispose();
        }
    }
}
