/*
 * Registers the virtual camera module and its feature with the Windsor container, so the container
 * can build the module and pass the feature to its constructor.
 */
using Castle.Facilities.Startable;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Tobii.EyeX.Interaction.Foundation;

namespace Tobii.EyeX.Interaction.Modules.VCam
{
    public class VirtualCameraInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(Component.For<VirtualCameraModule>());
            container.Register(Component.For<VirtualCameraFeature>());
        }
    }
}
