/*
 * Registers the presence module, its features, the blur manager, the window factories and helpers
 * with a Castle Windsor container.
 */
using Castle.MicroKernel;
using Castle.MicroKernel.Registration;
using Tobii.EyeX.Interaction.Modules.Presence.DimScreen;
using Tobii.EyeX.Interaction.Modules.Presence.Peeker;
using Tobii.Tech.NETCommon.Processes;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class PresenceInstaller : IWindsorInstaller
    {
        public void Install(Castle.Windsor.IWindsorContainer container, Castle.MicroKernel.SubSystems.Configuration.IConfigurationStore store)
        {
            // The monitor power controller is explicitly a singleton, while ActionQueue is
            // transient, so each resolve gets a new queue.
            container.Register(Component.For<IMonitorPowerController>().ImplementedBy<MonitorPowerController>().LifestyleSingleton());
            container.Register(Component.For<IActionQueue>().ImplementedBy<ActionQueue>().LifestyleTransient());

            // Registrations without a lifestyle use Windsor's default, which is singleton.
            container.Register(Component.For<PresenceModule>());
            container.Register(Component.For<DimScreenFeature>());
            container.Register(Component.For<LockWindowsFeature>());
            container.Register(Component.For<StayAwakeFeature>());

            container.Register(Component.For<PrivacyFeature>());
            container.Register(Component.For<IFaceIdFeature>().ImplementedBy<FaceIdFeature>());
            container.Register(Component.For<PeekerFeature>());

            // One BlurManager is registered for both interfaces, so the privacy and peeker
            // features share the same windows and blur flags.
            container.Register(Component.For<IPrivacyBlurManager, IPeekerBlurManager>().ImplementedBy<BlurManager>());

            // These factories decide which window types BlurManager creates.
            container.Register(Component.For<IPeekerScreenFactory>().ImplementedBy<DefaultPeekerWindowFactory>());
            container.Register(Component.For<IBlurScreenFactory>().ImplementedBy<DefaultBlurScreenFactory>());
        }
    }
}
