using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Tobii.EyeX.Common;
using Tobii.EyeX.ConfigLauncher;
using Tobii.EyeX.Framework.States;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.Registry;
using Xunit;

namespace Tobii.EyeX.Core.Tests
{
    public class StateProviderTests
    {
        private sealed class Launcher : IConfigApplicationLauncher
        {
            public event EventHandler<ConfigApplicationExitEventArgs> ApplicationExit;
            public event EventHandler<ConfigApplicationLaunchedEventArgs> ApplicationLaunched;

            public void Launch(ConfigApplicationId id) => ApplicationLaunched?.Invoke(this, new ConfigApplicationLaunchedEventArgs(id));

            public void Exit(ConfigApplicationId id) => ApplicationExit?.Invoke(this, new ConfigApplicationExitEventArgs(id, ConfigApplicationExitCode.Success));

            public bool TryLaunch(ConfigApplicationId applicationId, string args = "") => false;

            public string GetProcessName(ConfigApplicationId applicationId) => string.Empty;

            public void Dispose()
            {
            }
        }

        private static List<ConfigurationTool> ActiveTools(IStateProvider provider)
        {
            var bag = provider.GetState("status.configurationtool.active").Result;
            return new List<ConfigurationTool>((IEnumerable<ConfigurationTool>)bag.Data.GetProperties()[0].Value);
        }

        [Fact]
        public void A_launched_configuration_tool_is_listed_as_active_until_it_exits()
        {
            var launcher = new Launcher();
            var provider = new ActiveConfigurationToolsStateProvider(launcher, new StateManager(new CommandAndRegistryTests.NoInstrumentation()));

            launcher.Launch(ConfigApplicationId.Calibration);
            launcher.Launch(ConfigApplicationId.Calibration);
            Assert.Equal(ConfigurationTool.Calibration, Assert.Single(ActiveTools(provider)));

            launcher.Exit(ConfigApplicationId.Calibration);
            Assert.Empty(ActiveTools(provider));
        }

        [Fact]
        public void The_engine_reports_each_component_version_the_updater_recorded_and_an_empty_one_when_missing()
        {
            var key = RegistryKeys.UpdaterRegistryKey + @"\TobiiService";
            using (var written = RegistryHive32Helper.CreateSubKey(RegistryHive.LocalMachine, key))
            {
                written.SetValue("Version", "4.5.6");
            }

            try
            {
                var provider = new EngineVersionProvider(new SystemInformationFactory());

                Assert.Equal("4.5.6", provider.GetState("engine.info.internal.tobiiserviceversion").Result.Data.GetProperties()[0].Value);
                Assert.Equal("", provider.GetState("engine.info.internal.tobiieyexbundleversion").Result.Data.GetProperties()[0].Value);
                Assert.Null(provider.GetState("engine.info.unknown").Result);
            }
            finally
            {
                using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    machine.DeleteSubKeyTree(key, false);
                }
            }
        }
    }
}
