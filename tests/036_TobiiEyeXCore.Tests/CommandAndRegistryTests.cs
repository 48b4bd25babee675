using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Config;
using Tobii.EyeX.Core.RegistryRead;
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
            public readonly TaskCompletionSource<IStateBag> Changed = new TaskCompletionSource<IStateBag>();
            public void StateChanged(IStateBag stateBag) => Changed.TrySetResult(stateBag);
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

                Assert.Same(result.Changed.Task, await Task.WhenAny(result.Changed.Task, Task.Delay(10000)));
                var response = (RegistryReadResponse)result.Changed.Task.Result.Data.GetProperties()[0].Value;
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
    }
}
