using System;
using System.IO;
using System.Reflection;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Tobii.EyeX.Interaction.Core.Bootstrapping;
using Tobii.EyeX.Interaction.Core.ExtensionContracts;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Xunit;

namespace Tobii.EyeX.Interaction.Core.Tests
{
    /// <summary>
    /// The plug-in loader: Tobii.EyeX.Interaction.Extensions2.dll beside the core is loaded only when
    /// it is signed with the core's key. The built plug-in (077) has that key; this test assembly is
    /// signed with another.
    /// </summary>
    public class ExtensionsInstallerProviderTests
    {
        private static string PluginPath =>
            Path.Combine(Path.GetDirectoryName(typeof(ExtensionsInstallerProvider).Assembly.Location), "Tobii.EyeX.Interaction.Extensions2.dll");

        private static string ForeignAssemblyPath => typeof(ExtensionsInstallerProviderTests).Assembly.Location;

        [Fact]
        public void The_checker_accepts_the_plugin_and_refuses_an_assembly_signed_with_another_key()
        {
            Assert.True(StrongNameChecker.IsTobiiSignedAssembly(PluginPath, this));
            Assert.NotNull(AssemblyName.GetAssemblyName(ForeignAssemblyPath).GetPublicKey());
            Assert.False(StrongNameChecker.IsTobiiSignedAssembly(ForeignAssemblyPath, this));
        }

        [Fact]
        public void A_plugin_signed_with_another_key_is_not_loaded()
        {
            var original = Path.GetTempFileName();
            File.Copy(PluginPath, original, true);
            try
            {
                File.Copy(ForeignAssemblyPath, PluginPath, true);

                Assert.IsType<EmptyInstaller>(ExtensionsInstallerProvider.GetInstaller(this));
            }
            finally
            {
                File.Copy(original, PluginPath, true);
                File.Delete(original);
            }
        }

        [Fact]
        public void The_matching_plugin_is_loaded_and_its_statistics_guard_transmits_only_with_consent()
        {
            var installer = ExtensionsInstallerProvider.GetInstaller(this);
            Assert.Equal("Tobii.EyeX.Interaction.Extensions2.ExtensionsInstaller", installer.GetType().FullName);

            var store = new InMemorySettingsProvider();
            var settings = TestSupport.CreateUserSettings(store);
            using (var container = new WindsorContainer())
            {
                container.Register(Component.For<IUserSettings>().Instance(settings));
                container.Install(installer);

                Assert.NotNull(container.Resolve<IPortalStarter>());
                var guard = container.Resolve<IStatisticsGuard>();
                Assert.True(guard.CanRecordStatistics());
                Assert.True(guard.CanTransmitStatistics(), "transmits by default");

                var changed = false;
                guard.CanTransmitStatisticsChanged += (sender, args) => changed = true;
                store.Set("GX.TransmitUsageData", "False");

                Assert.False(guard.CanTransmitStatistics());
                // The settings tree calls change listeners through Dispatcher.Invoke(Delegate,
                // DispatcherPriority, object[]), which does not reach them under Mono.
                if (Type.GetType("Mono.Runtime") == null)
                {
                    Assert.True(changed, "change raised");
                }
            }
        }
    }
}
