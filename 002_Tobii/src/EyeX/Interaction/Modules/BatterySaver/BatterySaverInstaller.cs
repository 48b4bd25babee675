/*
 * Registers the power status stream and its helper, the battery saver module and both battery
 * saver features with Windsor. It then resolves BatterySaverStateHandler at install time.
 * Windsor's default singleton lifestyle means the module and the notification feature receive the
 * same BatterySaverFeature instance.
 */
using Castle.Windsor;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Tobii.EyeX.Interaction.Foundation.BatterySaverMode;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Windows.PowerStatus;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Experience.Streaming.WindowsAdapter.Core.PowerManagementNativeMethods;

namespace Tobii.EyeX.Interaction.Modules.BatterySaver
{
    public sealed class BatterySaverInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(Component.For<IPowerStatusUtils>().ImplementedBy<PowerStatusUtils>());
            // Both battery saver features receive this one stream and each attaches its own
            // endpoint to it.
            container.Register(Component.For<IStream<PowerStatus>>().ImplementedBy<PowerStatusStream>());
            container.Register(Component.For<BatterySaverModule>());
            container.Register(Component.For<BatterySaverFeature>());
            container.Register(Component.For<BatterySaverNotificationFeature>());

            //Ensure battery saver mode start logic resolves since it's never being instantaited from the "outside"
            container.Resolve<BatterySaverStateHandler>();
        }
    }
}
