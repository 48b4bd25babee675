using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Castle.DynamicProxy;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Foundation.Settings;
using Tobii.EyeX.Interaction.Settings.Framework;
using Xunit;

namespace Tobii.EyeX.Interaction.Statistics.Tests
{
    /// <summary>
    /// The startup statistics: the manager hands its recorder to each module and starts them; the
    /// driver module records a driver only when it is new or its version changed since the run
    /// whose values it kept in the persistent settings.
    /// </summary>
    public class DriverInfoStatisticsTests
    {
        private sealed class Providers : ISettingsProvidersFactory
        {
            private readonly ISettingsProvider _provider;
            public Providers(ISettingsProvider provider) { _provider = provider; }
            public ISettingsProvider[] CreatePrioritizedProviders() => new[] { _provider };
        }

        private sealed class Drivers : IWindowsDriverHelper
        {
            public List<WindowsDriverInfo> Installed = new List<WindowsDriverInfo>();
            public Task<List<WindowsDriverInfo>> RetrieveInstalledActiveTobiiDrivers() => Task.FromResult(Installed);
        }

        private sealed class Records : IInterceptor
        {
            public readonly List<string> Keys = new List<string>();
            public void Intercept(IInvocation invocation)
            {
                if (invocation.Method.Name == "Record")
                {
                    Keys.Add((string)invocation.Arguments[0]);
                }
            }
        }

        private static List<string> StartUp(UserSettings settings, Drivers drivers)
        {
            var records = new Records();
            var recorder = new ProxyGenerator().CreateInterfaceProxyWithoutTarget<IStatisticsRecorder>(records);
            var manager = new StatisticsModuleManager(new IStatisticsModule[] { new DriverInfoStatisticsModule(drivers, settings) }, recorder);
            manager.OnStartup();
            return records.Keys;
        }

        [Fact]
        public void A_driver_is_recorded_once_and_again_only_after_its_version_changes()
        {
            var settings = new UserSettings(new Providers(new InMemorySettingsProvider()));
            var drivers = new Drivers();
            var installed = new DateTime(2020, 1, 2);
            drivers.Installed.Add(new WindowsDriverInfo("Tobii Generic Driver", "id", "1.0", installed));
            drivers.Installed.Add(new WindowsDriverInfo("Tobii Unversioned", "id2", ""));

            Assert.Equal(new[] { "driver.version", "drivers.generic.installdate" }, StartUp(settings, drivers));
            Assert.Empty(StartUp(settings, drivers));

            drivers.Installed[0] = new WindowsDriverInfo("Tobii Generic Driver", "id", "1.1", installed);
            Assert.Equal(new[] { "driver.version" }, StartUp(settings, drivers));
        }
    }
}
