using System.Linq;

using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.FeatureToggling;

using Tobii.EyeX.Interaction.Modules.WindowsCore.Desktop;
using Tobii.EyeX.Interaction.Modules.WindowsCore.TaskSwitch.AltTab;
using Tobii.EyeX.Interaction.Modules.WindowsCore.TaskSwitch.SnapAssist;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore
{
	public class WindowsCoreModule : IModule
	{
        private readonly AltTabFeature _altTabFeature;

        private readonly SnapAssistFeature _snapAssistFeature;

        private readonly DesktopFeature _desktopFeature;

        private readonly ShellExperienceHostProcessAgentManager _shellExperienceHostProcessAgentManager;

        private readonly MainExplorerProcessAgentManager _mainExplorerProcessAgentManager;

		/// <summary>
		/// Internal so that only the container, through the non-public activator, creates the
		/// module.
		/// </summary>
		internal WindowsCoreModule(
            AltTabFeature altTabFeature,
            SnapAssistFeature snapAssistFeature,
            DesktopFeature desktopFeature,
            ShellExperienceHostProcessAgentManager shellExperienceHostProcessAgentManager,
            MainExplorerProcessAgentManager mainExplorerProcessAgentManager)
		{
			_altTabFeature = altTabFeature;
            _snapAssistFeature = snapAssistFeature;
            _desktopFeature = desktopFeature;
            _shellExperienceHostProcessAgentManager = shellExperienceHostProcessAgentManager;
		    _mainExplorerProcessAgentManager = mainExplorerProcessAgentManager;
        }

		public void RegisterFeaturesIn(IFeatureToggler featureToggler)
		{
            // Each lambda picks the user setting that turns the feature on or off.
            featureToggler.RegisterRunnable(_altTabFeature, x => x.WindowsCore.AppSwitcher.AltTab);
            featureToggler.RegisterRunnable(_snapAssistFeature, x => x.WindowsCore.SnapAssist);
            featureToggler.RegisterRunnable(_desktopFeature, x => x.WindowsCore.DesktopSettings);

            // The manager runs only while the predicate over the listed features is true: if
            // the desktop, the snap assist or the alt-tab feature is running it starts, and when
            // all stop it stops too.
            featureToggler.RegisterServicingRunnable(
                _mainExplorerProcessAgentManager,
                // Only keep this service alive if any of the other features need it.
                sequence => sequence.Any(t => t.IsRunning),
                _desktopFeature,
                _snapAssistFeature,
                _altTabFeature);
        }
	}
}
