/*
 * Registers seven statistics modules in Windsor as implementations of IStatisticsModule, each
 * under its own explicit name. It also registers StatisticsModuleManager as the implementation of
 * IStatisticsModuleManager, which the bootstrapper resolves and starts.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Castle.Windsor.Installer;
using Tobii.EyeX.Interaction.Statistics;

namespace Tobii.EyeX.Interaction.Bootstrapping
{
    public class StatisticsInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // All seven registrations share the IStatisticsModule service. The Named call gives
            // each one a distinct name under which it can be resolved on its own.
            container.Register(
                Component.For<IStatisticsModule>().
                    ImplementedBy<ScreenPlaneStatisticsModule>().Named("ScreenPlaneStatisticsModule"));

            container.Register(
                Component.For<IStatisticsModule>().
                    ImplementedBy<TrackerInfoStatisticsModule>().Named("TrackerInfoStatisticsModule"));

            container.Register(
                Component.For<IStatisticsModule>().
                    ImplementedBy<BundleInfoStatisticsModule>().Named("BundleInfoStatisticsModule"));

            container.Register(
                Component.For<IStatisticsModule>().
                    ImplementedBy<WindowsHelloInfoStatisticsModule>().Named("WindowsHelloInfoStatisticsModule"));

            container.Register(
                Component.For<IStatisticsModule>().
                    ImplementedBy<DriverInfoStatisticsModule>().Named("DriverInfoStatisticsModule"));

            container.Register(
                Component.For<IStatisticsModule>().
                    ImplementedBy<StoreAppInfoStatisticsModule>().Named("StoreAppInfoStatisticsModule"));

            container.Register(
                Component.For<IStatisticsModule>().
                    ImplementedBy<DeviceTypeStatisticsModule>().Named("DeviceTypeStatisticsModule"));

            // The manager is registered after the modules. InitStatistics resolves it to call
            // OnStartup.
            container.Register(
                Component.For<IStatisticsModuleManager>().
                    ImplementedBy<StatisticsModuleManager>());
        }
    }
}
