/*
 * Registers this assembly's implementations of eight core and settings contracts with a Castle
 * Windsor container, pairing each interface with one concrete class from this project. The host
 * then receives these classes wherever it resolves those interfaces, so replacing an
 * implementation means changing its single line here.
 */
using Castle.MicroKernel;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;

using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Constraints;
using Tobii.EyeX.Interaction.Core.ExtensionContracts;
using Tobii.EyeX.Interaction.Core.Settings;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Extensions2.Module.KeyboardLightColor;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.UI.ExtensionContracts;
using Tobii.EyeX.Interaction.Settings.UI.ViewModels.SettingsItem;

namespace Tobii.EyeX.Interaction.Extensions2
{
	public class ExtensionsInstaller : IWindsorInstaller
	{
		public void Install(IWindsorContainer container, IConfigurationStore store)
		{
			// Windsor's default lifestyle is singleton, so each class below is built once per
			// container; StatisticsGuard therefore subscribes to settings changes only once, and
			// Windsor disposes it along with the container.
			container.Register(
				Component.For<IPortalStarter>().ImplementedBy<PortalStarter>(),
				Component.For<IExternalNotificationsListener>().ImplementedBy<ExternalNotificationsListener>(),
				Component.For<IStatisticsGuard>().ImplementedBy<StatisticsGuard>(),
				Component.For<IBundleStackProvider>().ImplementedBy<BundleStackProvider>(),
				Component.For<ILightEffectsSettingsItem>().ImplementedBy<LightEffectsSettingsItem>(),
				Component.For<IAboutSectionsVisibilityProvider>().ImplementedBy<AboutSectionsVisibilityProvider>(),
				Component.For<ITroubleshooterVersionSelector>().ImplementedBy<TroubleshooterVersionSelector>(),
				Component.For<IKeyboardLightColorModule>().ImplementedBy<DummyKeyboardLightColorModule>()
				);
		}
	}
}
