/*
 * Builds the device list and the two facades that track it: device streams and command interfaces.
 * Both facades subscribe to the devices object's Changed event and read its current device when
 * they are constructed. Disposing tears down the device list and then detaches the stream facade.
 */
using System;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;
using Tobii.Experience.Streaming.DeviceAdapter.Util;
using Tobii.Experience.Streaming.Definitions;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device;

namespace Tobii.Experience.Streaming.DeviceAdapter
{
    /// <summary>
    /// Wraps Stream Engine to provide access to Tobii Eye Trackers.
    /// </summary>
    internal class StreamEngineAdapter : IDevicesAndStreams, IDisposable
    {
        /// <summary>
        /// Connected devices.
        /// </summary>
        public IDevices Devices => _devices;

        private readonly Devices.Devices _devices;

        /// <summary>
        /// Device data streams.
        /// </summary>
        public IDeviceStreams DeviceStreams => _deviceStreams;

        private readonly DeviceStreams _deviceStreams;

        /// <summary>
        /// Command interfaces.
        /// </summary>
        public ICommandInterfaces CommandInterfaces => _commandInterfaces;

        private readonly CommandInterfaces _commandInterfaces;

        public StreamEngineAdapter(
            ILicenseProvider licenseProvider,
            ITimerFactory timerFactory,
            IUserNameProvider userNameProvider,
            IStreamEngineWrapperFactory streamEngineWrapperFactory,
            IDeviceSelection deviceSelection,
            bool extendedCapabilitiesCheck
            )
        {
            // The devices object is created first because both facades below read its current
            // device in their constructors.
            _devices = new Devices.Devices(streamEngineWrapperFactory, licenseProvider, deviceSelection, timerFactory, userNameProvider, extendedCapabilitiesCheck);
            // Devices is the property that returns _devices, so both facades share the one
            // instance created above.
            _deviceStreams = new DeviceStreams(Devices);
            _commandInterfaces = new CommandInterfaces(Devices);
        }

        public void Dispose()
        {
            _devices.Dispose();
            _deviceStreams.Dispose();
        }
    }
}
