/*
 * Registers the pointer module's services with a Castle Windsor container so that PointersModule
 * and its dependencies can be built by constructor injection. Concrete behaviors and features are
 * registered as themselves, each interface is bound to one implementation, and one delegate type
 * is built by a factory method.
 */
using Castle.Core.Logging;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.Input;
using Tobii.EyeX.Interaction.Foundation.Input.Mouse;
using Tobii.EyeX.Interaction.Modules.Pointers.Behaviors;
using Tobii.EyeX.Interaction.Core.Win32;
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention.Direction;

namespace Tobii.EyeX.Interaction.Modules.Pointers
{
    public class PointersInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // Registrations without a lifestyle call get Windsor's default singleton lifestyle, so
            // the module and both warp behaviors are each shared by every component that depends
            // on them.
            container.Register(Component.For<PointersModule>());
            container.Register(Component.For<SingleMonitorWarpBehavior>());
            container.Register(Component.For<MultiMonitorWarpBehavior>());
            container.Register(Component.For<IInputAcquisitionProfileWrapper>().ImplementedBy<InputAcquisitionProfileWrapper>());
            container.Register(Component.For<ICursorWarper>().ImplementedBy<CursorWarper>());
            container.Register(Component.For<IMouseTriggeredWarpProcessManager>().ImplementedBy<MouseTriggeredWarpProcessManager>());
            // Transient, so each resolution of IMouseAnalyzer creates a new instance instead of
            // sharing one.
            container.Register(Component.For<IMouseAnalyzer>().ImplementedBy<MouseAnalyzer>().LifestyleTransient());
            container.Register(Component.For<WindowsLookToMoveFeature>());
            container.Register(Component.For<IAttentionModel>().ImplementedBy<AttentionModel>());

            container.Register(Component.For<IWindowMover>().ImplementedBy<WindowMover>());

            container.Register(Component.For<IDirectionAlgorithmFactory>().ImplementedBy<DirectionAlgorithmFactory>());
            container.Register(Component.For<IScreenRegionProvider>().ImplementedBy<ScreenRegionProvider>());
            // Windsor cannot build a delegate from a constructor, so the factory lambda wraps the
            // static ScreenRegionEnumHelper.ComputeRegions method as the DesktopRegionFunc to hand
            // out.
            container.Register(Component.For<DesktopRegionFunc>().UsingFactoryMethod(() => new DesktopRegionFunc(ScreenRegionEnumHelper.ComputeRegions)));
        }
    }
}
