/*
 * Windsor installer that registers the screen time module and its three feature classes with the
 * container, so the module's constructor can receive the features as dependencies. All four use
 * Windsor's default lifestyle, which is singleton.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;

using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Modules.ScreenTime;

public class ScreenTimeInstaller : IWindsorInstaller
{

    public void Install (IWindsorContainer container, IConfigurationStore store)
    {
        container.Register (Component.For<ScreenTimeModule> ());
        container.Register (Component.For<DistanceToScreenFeature> ());
        container.Register (Component.For<MovementFeature> ());
        container.Register (Component.For<ScreenBreaksFeature> ());
    }
}
