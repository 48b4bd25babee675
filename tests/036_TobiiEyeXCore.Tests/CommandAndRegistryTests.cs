using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Config;
using Tobii.EyeX.ConfigLauncher;
using Tobii.EyeX.Core.RegistryRead;
using Tobii.EyeX.Core.RegistryWrite;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.Interaction.Framework;
using Xunit;

namespace Tobii.EyeX.Core.Tests
{
    public class CommandAndRegistryTests
    {
        internal class NoInstrumentation : IInstrumentation
        {
            public void Decrement(CounterEnum counter) { }
            public void Increment(CounterEnum counter, int n = 1) { }
            public void RawValue(CounterEnum counter, int n) { }
        }

        private class Observer : IStateObserver
        {
            public Observer(string path) { ObservesPaths = new[] { new PropertyPath(path) }; }
            public IEnumerable<PropertyPath> ObservesPaths { get; }
            public bool IsStore => false;
            public readonly BlockingCollection<IStateBag> Changed = new BlockingCollection<IStateBag>();
            public void StateChanged(IStateBag stateBag) => Changed.Add(stateBag);

            public T Next<T>()
            {
                Assert.True(Changed.TryTake(out var bag, 10000), "no answer");
                return (T)bag.Data.GetProperties()[0].Value;
            }
        }

        private static ICommand ProfileCommand(CommandType type, params string[] nameValues)
        {
            var data = new PropertyBagBuilder();
            for (var i = 0; i < nameValues.Length; i += 2)
            {
                data.Add(nameValues[i], nameValues[i + 1]);
            }

            return Command.Create(type, data.Build());
        }

        [Fact]
        public async Task A_registry_read_signal_is_answered_with_the_value_the_registry_holds()
        {
            var key = @"Software\TobiiEyeXCoreTests\" + Guid.NewGuid().ToString("N");
            using (var written = Registry.CurrentUser.CreateSubKey(key))
            {
                written.SetValue("Greeting", "hello");
            }

            try
            {
                var stateManager = new StateManager(new NoInstrumentation());
                var result = new Observer("signal.registry.readresult");
                stateManager.AddObserver(result);
                new RegistryReadingServiceProvider(stateManager, new RegistryReader());

                await stateManager.SetState(StateBag.CreateForValue("signal.registry.read", new PropertyBagBuilder()
                    .Add("Hive", RegistryHive.CurrentUser)
                    .Add("View", RegistryView.Default)
                    .Add("Key", key)
                    .Add("Field", "Greeting")
                    .Add("Id", "42")
                    .Build()));

                var response = result.Next<RegistryReadResponse>();
                Assert.True(response.IsSuccessful);
                Assert.Equal("hello", response.FieldValue);
                Assert.Equal("42", response.Id);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
        }

        [Fact]
        public async Task A_registry_write_signal_sets_the_value_and_an_incomplete_one_is_refused_with_its_id()
        {
            var key = @"Software\TobiiEyeXCoreTests\" + Guid.NewGuid().ToString("N");
            try
            {
                var stateManager = new StateManager(new NoInstrumentation());
                var result = new Observer("signal.registry.writeresult");
                stateManager.AddObserver(result);
                new RegistryWritingServiceProvider(stateManager, new RegistryWriter());
                var request = new PropertyBagBuilder()
                    .Add("Hive", RegistryHive.CurrentUser)
                    .Add("View", RegistryView.Default)
                    .Add("Key", key)
                    .Add("Field", "Greeting")
                    .Add("Id", "7");

                await stateManager.SetState(StateBag.CreateForValue("signal.registry.write", request.Add("Value", "hello").Build()));

                Assert.True(result.Next<RegistryWriteResponse>().IsSuccessful);
                using (var written = Registry.CurrentUser.OpenSubKey(key))
                {
                    Assert.Equal("hello", written?.GetValue("Greeting"));
                }

                await stateManager.SetState(StateBag.CreateForValue("signal.registry.write", new PropertyBagBuilder()
                    .Add("Key", key)
                    .Add("Id", "8")
                    .Build()));

                var refused = result.Next<RegistryWriteResponse>();
                Assert.False(refused.IsSuccessful);
                Assert.Equal("8", refused.Id);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
        }

        [Fact]
        public void A_create_profile_command_creates_the_profile_in_the_configuration_store_once()
        {
            var store = Path.Combine(Path.GetTempPath(), "tetconfig-036-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("TETCONFIG_DIR", store);
            try
            {
                using (var configuration = new ConfigurationProvider())
                {
                    var commands = new CommandManager();
                    new EyeTrackingConfigurationObserver(new StateManager(new NoInstrumentation()), configuration, commands, null);
                    var create = Command.Create(CommandType.CreateUserProfile, new PropertyBagBuilder().Add("ProfileName", "Alice").Build());

                    commands.HandleCommand(create);

                    Assert.Contains("Alice", configuration.GetUserProfiles());
                    var again = Assert.Throws<CommandException>(() => commands.HandleCommand(create));
                    Assert.Equal(ResultCode.ProfileAlreadyExists, again.ResultCode);
                }
            }
            finally
            {
                if (Directory.Exists(store)) Directory.Delete(store, true);
            }
        }

        [Fact]
        public void Profile_commands_refuse_unknown_or_taken_names_and_deleting_the_current_profile_makes_another_current()
        {
            var store = Path.Combine(Path.GetTempPath(), "tetconfig-036-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("TETCONFIG_DIR", store);
            try
            {
                using (var configuration = new ConfigurationProvider())
                {
                    var commands = new CommandManager();
                    new EyeTrackingConfigurationObserver(new StateManager(new NoInstrumentation()), configuration, commands, null);
                    commands.HandleCommand(ProfileCommand(CommandType.CreateUserProfile, "ProfileName", "Alice"));
                    commands.HandleCommand(ProfileCommand(CommandType.CreateUserProfile, "ProfileName", "Bob"));
                    commands.HandleCommand(ProfileCommand(CommandType.SetCurrentProfile, "ProfileName", "Bob"));

                    Assert.Equal(ResultCode.InvalidProfileName, Assert.Throws<CommandException>(() =>
                        commands.HandleCommand(ProfileCommand(CommandType.SetCurrentProfile, "ProfileName", "Nobody"))).ResultCode);
                    Assert.Equal(ResultCode.ProfileAlreadyExists, Assert.Throws<CommandException>(() =>
                        commands.HandleCommand(ProfileCommand(CommandType.RenameUserProfile, "OldProfileName", "Alice", "ProfileName", "Bob"))).ResultCode);
                    Assert.Equal(ResultCode.InvalidArgument, Assert.Throws<CommandException>(() =>
                        commands.HandleCommand(ProfileCommand(CommandType.AddCalibrationToProfile, "ProfileName", "Alice", "Uri", "tobii-ttp://tracker/"))).ResultCode);

                    commands.HandleCommand(ProfileCommand(CommandType.DeleteUserProfile, "ProfileName", "Bob"));

                    Assert.DoesNotContain("Bob", configuration.GetUserProfiles());
                    Assert.Contains(configuration.GetCurrentUserProfile(), configuration.GetUserProfiles());
                }
            }
            finally
            {
                if (Directory.Exists(store)) Directory.Delete(store, true);
            }
        }

        [Fact]
        public void A_configuration_tool_the_engine_cannot_launch_is_refused_as_an_argument_error()
        {
            Assert.Equal(ConfigApplicationId.Calibration, InteractionEngine.ConvertToApplicationAction(ConfigurationTool.Calibration));
            foreach (var tool in new[] { ConfigurationTool.Dashboard, ConfigurationTool.NewWorldsLauncher, (ConfigurationTool)9999 })
            {
                Assert.Equal(ResultCode.CommandArgumentError,
                    Assert.Throws<CommandException>(() => InteractionEngine.ConvertToApplicationAction(tool)).ResultCode);
            }
        }
    }
}
