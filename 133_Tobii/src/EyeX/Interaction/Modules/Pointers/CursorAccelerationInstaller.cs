/*
 * Registers the pointers module, the motion warp behavior and the mouse state and mouse manager
 * services with the Windsor container, mapping each interface to a concrete class. The stand-alone
 * app installs these registrations after the core and foundation installers, then resolves
 * PointersModule from the container.
 */
using System.Windows;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Tobii.EyeX.Interaction.Core.FeatureToggling;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.Processes;
using Tobii.EyeX.Interaction.Foundation.Bootstrapping;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Modules.Pointers.Behaviors;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Interaction.Modules.Pointers
{
    public class CursorAccelerationInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(Component.For<PointersModule>());

            container.Register(Component.For<MotionWarpBehavior>());
            container.Register(Component.For<IMouseStateManager>().ImplementedBy<MouseStateManager>());
            container.Register(Component.For<IMouseManager>().ImplementedBy<MouseManager>());
        }
    }
}
