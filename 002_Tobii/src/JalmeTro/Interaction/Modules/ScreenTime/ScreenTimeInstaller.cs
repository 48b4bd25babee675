namespace Tobii.JalmeTro.Interaction.Modules.ScreenTime
{
	using Castle.MicroKernel.Registration;
	using Castle.MicroKernel.SubSystems.Configuration;
	using Castle.Windsor;

	/// <summary>
	/// Each component is registered with Windsor's default lifestyle, so the module and features
	/// share one instance per container.
	/// </summary>
	public class ScreenTimeInstaller : IWindsorInstaller
	{
		public void Install(IWindsorContainer container, IConfigurationStore store)
		{
			// Register as 'self' to allow it to be injected into the shell for use as a module.
			container.Register(Component.For<ScreenTimeModule>());

			// Register features as components
			container.Register(Component.For<DistanceToScreenFeature>());

			// The feature must be registered for ScreenTimeModule's constructor to resolve.
			container.Register(Component.For<ScreenBreaksFeature>());
		}
	}
}
