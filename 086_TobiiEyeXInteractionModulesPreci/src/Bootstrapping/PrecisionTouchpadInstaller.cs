/*
 * Registers the precision touchpad module's services with a Castle Windsor container so that the
 * container can build them along with their dependencies. Interface entries map a contract to one
 * implementation, while the bare Component.For entries register a concrete class as its own
 * service. Every entry uses Windsor's default singleton lifestyle, so all consumers of, for
 * example, IPtpCommunicatorFactory share one instance.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Visualizers;
using Tobii.EyeX.Interaction.Modules.PrecisionTouchpad.Configuration;
using Tobii.EyeX.Interaction.Modules.PrecisionTouchpad.Features;
using Tobii.EyeX.Interaction.PtpDriverClient;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Modules.PrecisionTouchpad.Bootstrapping
{
    public class PrecisionTouchpadInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // A single Register call takes every component, and their order here does not affect
            // resolution because Windsor resolves dependencies when a component is first
            // requested.
            container.Register(
                Component.For<IConstraintFactory<PrecisionTouchpadConstraintAttribute>>().ImplementedBy<PrecisionTouchpadConstraintFactory>(),
                Component.For<PrecisionTouchpadModule>(),
                Component.For<IPtpCommunicationFeature>().ImplementedBy<PtpCommunicationFeature>(),
                Component.For<PtpScrollFeature>(),
                Component.For<PtpWarpFeature>(),
                Component.For<PtpEyeTouchWarpFeature>(),
                Component.For<TaskSwitchingFeature>(),
                Component.For<IPtpDeviceNameService>().ImplementedBy<PtpDeviceNameService>(),
                Component.For<IPtpCommunicatorFactory>().ImplementedBy<PtpCommunicatorFactory>(),
                Component.For<PtpCursorManager>(),
                Component.For<BrightnessProvider>(),
                Component.For<IEyeTouchVisualization>().ImplementedBy<EyeTouchVisualization>()
                );
        }
    }
}
