/*
 * Registers the statistics components with a Castle Windsor container: one driver account
 * provider, seven IStatisticsModule implementations and the module manager. Each module
 * registration carries its own explicit name, so the seven implementations of the same service are
 * kept apart.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Tobii.EyeX.Interaction.Statistics.Modules;
using Tobii.Tech.NETCommon.Registry.Driver;

namespace Tobii.EyeX.Interaction.Statistics.Installer
{
    public class StatisticsInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // DeviceTypeStatisticsModule takes this provider in its constructor, so it has to be
            // registered for that module to be built.
            container.Register(Component.For<IDriverAccountProvider>().ImplementedBy<DriverAccountProvider>().Named("DriverAccountProvider"));
            container.Register(Component.For<IStatisticsModule>().ImplementedBy<ScreenPlaneStatisticsModule>().Named("ScreenPlaneStatisticsModule"));
            container.Register(Component.For<IStatisticsModule>().ImplementedBy<TrackerInfoStatisticsModule>().Named("TrackerInfoStatisticsModule"));
            container.Register(Component.For<IStatisticsModule>().ImplementedBy<BundleInfoStatisticsModule>().Named("BundleInfoStatisticsModule"));
            container.Register(Component.For<IStatisticsModule>().ImplementedBy<WindowsHelloInfoStatisticsModule>().Named("WindowsHelloInfoStatisticsModule"));
            container.Register(Component.For<IStatisticsModule>().ImplementedBy<DriverInfoStatisticsModule>().Named("DriverInfoStatisticsModule"));
            container.Register(Component.For<IStatisticsModule>().ImplementedBy<StoreAppInfoStatisticsModule>().Named("StoreAppInfoStatisticsModule"));
            container.Register(Component.For<IStatisticsModule>().ImplementedBy<DeviceTypeStatisticsModule>().Named("DeviceTypeStatisticsModule"));
            // The manager's constructor receives the IStatisticsModule components above as one
            // sequence, then calls Init and later OnStartup on each of them.
            container.Register(Component.For<IStatisticsModuleManager>().ImplementedBy<StatisticsModuleManager>());
        }
    }
}
