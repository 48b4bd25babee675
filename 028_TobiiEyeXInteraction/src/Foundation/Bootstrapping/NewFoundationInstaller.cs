/*
 * Registers an existing interaction host and the services around it in a Castle Windsor container.
 * Install first adds the host itself, its Context and its Streams as fixed instances, along with
 * command sending, configuration flow launching and snapping. It then adds state observers, gaze
 * stream providers and the screen region selector. Install reads Context and Streams from the host
 * at the moment it runs.
 */
using Castle.MicroKernel;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Snapping;
using Tobii.EyeX.Interaction.Foundation.ScreenRegionSelecting;
using Tobii.EyeX.Interaction.Foundation.ScreenRegionSelecting.ViewModels;
using Tobii.EyeX.Interaction.Foundation.Snapping;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.Views;
using Tobii.EyeX.Model;
using Tobii.EyeX.Common;

namespace Tobii.EyeX.Interaction.Foundation.Bootstrapping
{
	/// <summary>
	/// As an IWindsorInstaller, this class only takes effect when a container runs it, for example
	/// through container.Install.
	/// </summary>
	public class NewFoundationInstaller : IWindsorInstaller
	{
		/// <summary>
		/// Kept so that Install can register the host and its Context and Streams as instances.
		/// </summary>
		private readonly IInteractionHost _host;

		public NewFoundationInstaller(IInteractionHost host)
		{
			_host = host;
		}

		/// <summary>
		/// Calls Register once for the core services and then runs one helper per group of
		/// services.
		/// </summary>
		public void Install(IWindsorContainer container, IConfigurationStore store)
		{
			// Context, streams and host are registered as the existing host instances, so every
			// resolve returns those same objects rather than new ones.
			container.Register(Component.For<IContext>().Instance(_host.Context), Component.For<GlobalDataStreamAgent>().Instance(_host.Streams), Component.For<ICommandSender>().ImplementedBy<CommandSender>(), Component.For<IInteractionHost, InteractionHost>().Instance(_host), Component.For<InteractorsVisualizerWindow>(), Component.For<WindowCommandSender>(), Component.For<IConfigurationFlowLauncher>().ImplementedBy<ConfigurationFlowLauncher>(), Component.For<ISnappingAssistant>().ImplementedBy<InteractorSnappingAssistant>());
			// State observers are registered after the core services above, which include
			// IContext.
			RegisterStateHelpers(container);
			// Adds the fixation, gaze and eye position providers.
			RegisterStreamHelpers(container);
			// Adds the screen region selector and its view model last.
			RegisterScreenRegionSelector(container);
		}

		private void RegisterScreenRegionSelector(IWindsorContainer container)
		{
			// No lifestyle is given for either component, so Windsor's default singleton lifestyle
			// applies, and every resolve within this container shares one selector and one view
			// model.
			container.Register(Component.For<ScreenRegionSelector>(), Component.For<ScreenRegionSelectorViewModel>());
		}

		/// <summary>
		/// Every interface-backed observer here is marked singleton and fallback.
		/// EyeTrackingScreenManager is registered as one component under IScreenManager,
		/// IEyeTrackingScreenProvider and its own class, so resolving any of the three yields the
		/// same component.
		/// </summary>
		private void RegisterStateHelpers(IWindsorContainer container)
		{
			// IsFallback lets another registration of the same interface take precedence, so a
			// host can supply its own observer without removing these defaults.
			container.Register(Component.For<IEngineActivationManager>().ImplementedBy<EngineActivationManager>(), Component.For<FailedActionStateObserver>(), Component.For<ActivationKeyBindingStateObserver>(), Component.For<PanKeyBindingStateObserver>(), Component.For<IEyeTrackingEnabledStateObserver>().ImplementedBy<EyeTrackingEnabledStateObserver>().LifestyleSingleton()
				.IsFallback(), Component.For<IProfilesStateObserver>().ImplementedBy<ProfilesStateObserver>().LifestyleSingleton()
				.IsFallback(), Component.For<IProfileNameStateObserver>().ImplementedBy<ProfileNameStateObserver>().LifestyleSingleton()
				.IsFallback(), Component.For<ICurrentProfileTrackedEyesObserver>().ImplementedBy<CurrentProfileTrackedEyesObserver>().LifestyleSingleton()
				.IsFallback(), Component.For<GuestCalibrationBindingStateObserver>().IsFallback(), Component.For<IEyeTrackingDeviceStatusObserver>().ImplementedBy<EyeTrackingDeviceStatusObserver>().LifestyleSingleton()
				.IsFallback(), Component.For<FocusedInteractorStateObserver>(), Component.For<IScreenManager, IEyeTrackingScreenProvider, EyeTrackingScreenManager>().ImplementedBy<EyeTrackingScreenManager>(), Component.For<IEyeTrackingScreenBoundsProvider>().ImplementedBy<EyeTrackingScreenBoundsProvider>(), Component.For<ActiveConfigurationToolsStateObserver>(), Component.For<IEyetrackingConfigurationStatusObserver>().ImplementedBy<EyetrackingConfigurationStatusObserver>().LifestyleSingleton()
				.IsFallback(), Component.For<IEyeTrackerIntegrationTypeStateObserver>().ImplementedBy<EyeTrackerIntegrationTypeStateObserver>().LifestyleSingleton()
				.IsFallback(), Component.For<IEdiEyePositionStateObserver>().ImplementedBy<EdiEyePositionStateObserver>().LifestyleSingleton()
				.IsFallback(), Component.For<IEyeTrackerInfoGenerationObserver>().ImplementedBy<EyeTrackerInfoGenerationObserver>().LifestyleSingleton()
				.IsFallback());
		}

		/// <summary>
		/// These providers are registered without an explicit lifestyle, so under Windsor's
		/// singleton default each one is shared by all of its consumers.
		/// </summary>
		private void RegisterStreamHelpers(IWindsorContainer container)
		{
			// Gaze data providers are resolved through their interfaces, so consumers depend only
			// on IFixationProvider, IGazeManager and IEyePositionProvider.
			container.Register(Component.For<IFixationProvider>().ImplementedBy<FixationProvider>(), Component.For<IGazeManager>().ImplementedBy<GazeProvider>(), Component.For<IEyePositionProvider>().ImplementedBy<EyePositionProvider>());
		}
	}
}
