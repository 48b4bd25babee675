/*
 * Registers the Just type components with the Windsor container so they can be built with their
 * constructor dependencies injected. Windsor's default lifestyle is singleton, so the module, the
 * core and the controllers share single instances, which the event wiring in JustTypeCore relies
 * on.
 */
using System;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Tobii.EyeX.Interaction.Core.Bootstrapping;
using Tobii.EyeX.Interaction.Modules.JustType.ViewModels;
using Tobii.EyeX.Interaction.Modules.JustType.Views;

namespace Tobii.EyeX.Interaction.Modules.JustType
{
	public class JustTypeInstaller : IWindsorInstaller
	{
		public void Install(IWindsorContainer container, IConfigurationStore store)
		{
			// JustTypeModule has only an internal constructor, and this is the only registration
			// that names a non-default activator.
			container.Register(Component.For<JustTypeModule>().Activator<NonPublicComponentActivator>());
			container.Register(Component.For<JustTypeCore>());

			container.Register(Component.For<JustTypeView>());
			container.Register(Component.For<JustTypeViewModel>());

			container.Register(Component.For<JustTypeAcquisitionProfile>());
			container.Register(Component.For<JustTypeFocusManager>());
			container.Register(Component.For<JustTypeGazeController>());

			container.Register(Component.For<TypingController>());
		}
	}
}
