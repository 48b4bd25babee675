/*
 * Registers the pointer-warp module, its behaviors and the services they depend on with a Castle
 * Windsor container, mapping each interface to its implementation. Windsor resolves constructor
 * dependencies among these registrations. All components use Windsor's default lifestyle except
 * the mouse analyzer.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Tobii.JalmeTro.Interaction.Core.Input;
using Tobii.JalmeTro.Interaction.Core.Input.Mouse;
using Tobii.JalmeTro.Interaction.Core.Win32;
using Tobii.JalmeTro.Interaction.Modules.Pointers.Behaviors;
using Tobii.JalmeTro.Interaction.Modules.Pointers.Behaviors.Direction;

namespace Tobii.JalmeTro.Interaction.Modules.Pointers
{
    /// <summary>
    /// Mouse pointer warping based on various aspects of the user's eyes.
    /// </summary>
    public class PointersInstaller : IWindsorInstaller
    {
        /// <exclude />
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(Component.For<PointersModule>());
            container.Register(Component.For<SingleMonitorWarpBehavior>());
            container.Register(Component.For<MultiMonitorWarpBehavior>());
            container.Register(Component.For<IInputAcquisitionProfileWrapper>().ImplementedBy<InputAcquisitionProfileWrapper>());
            container.Register(Component.For<ICursorWarper>().ImplementedBy<CursorWarper>());
            container.Register(Component.For<IMouseTriggeredWarpProcessManager>().ImplementedBy<MouseTriggeredWarpProcessManager>());
            // Transient, so each resolution of IMouseAnalyzer gets a new instance, unlike the
            // other registrations here.
            container.Register(Component.For<IMouseAnalyzer>().ImplementedBy<MouseAnalyzer>().LifestyleTransient());

            container.Register(Component.For<WindowsLookToMoveFeature>());
            // Resolving AttentionModel through this interface supplies its IScreenRegionProvider
            // from the registration below.
            container.Register(Component.For<IAttentionModel>().ImplementedBy<AttentionModel>());
            container.Register(Component.For<IWindowMover>().ImplementedBy<WindowMover>());
            container.Register(Component.For<ISystemEvents>().ImplementedBy<SystemEventsAdapter>());
            container.Register(Component.For<IDisplayAttentionStream>().ImplementedBy<DisplayAttentionStream>());
            container.Register(Component.For<IDirectionAlgorithmFactory>().ImplementedBy<DirectionAlgorithmFactory>());
            container.Register(Component.For<IScreenRegionProvider>().ImplementedBy<ScreenRegionProvider>());

            // A delegate type has no implementation class, so it is registered through a factory
            // that returns ComputeRegions as the delegate instance.
            container.Register(Component.For<DesktopRegionFunc>().UsingFactoryMethod<DesktopRegionFunc>(() => ScreenRegionEnumHelper.ComputeRegions));
        }
    }
}
