/*
 * Registers the ambient light level stream, taken from the device streams, together with the
 * logger module and feature in Windsor. IDevicesAndStreams is resolved immediately inside Install,
 * so it must already be registered when this installer runs.
 */
using Castle.Windsor;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;

namespace Tobii.EyeX.Interaction.Modules.AmbientLightLevelLogger
{
    public sealed class AmbientLightLevelLoggerInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(Component.For<IAvailabilityStream<AmbientLightLevelData>>().Instance(container.Resolve<IDevicesAndStreams>().DeviceStreams.AmbientLightLevel));
            container.Register(Component.For<AmbientLightLevelLoggerModule>());
            container.Register(Component.For<AmbientLightLevelLoggerFeature>());
        }
    }
}
