using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation.ExperienceAppCommunication.InteractionSettings;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.EyeX.Interaction.Settings.IpcContract;
using Tobii.Interaction;
using Xunit;

namespace Tobii.EyeX.Interaction.Core.Tests
{
    /// <summary>
    /// The settings IPC server and a client on the in-process EyeX engine of
    /// stubs/Tobii.EyeX.Client.Interop: the client writes commands to
    /// signal.interactionsettings.command and reads the answers from signal.interactionsettings.response.
    /// </summary>
    public class InteractionSettingsIpcServerTests
    {
        private const string MouseWarpEnabledKey = "pointer.singlemonitormousewarp.enabled";

        private sealed class NoAvailability : IUserSettingsAvailabilityWrapper
        {
            public event EventHandler AvailabilityChanged { add { } remove { } }

            public bool TryGetAvailability(string key, out Availability availability, out FailedCriteria failedCriteria)
            {
                availability = default(Availability);
                failedCriteria = default(FailedCriteria);
                return false;
            }
        }

        /// <summary>
        /// What the settings client sends as a SetValue command's data.
        /// </summary>
        public class KeyValue
        {
            public string key;
            public string value;
        }

        private static int _lastId;

        /// <summary>
        /// Writes the command (again, under a new id, until the server has started observing) and
        /// gives the response to it.
        /// </summary>
        private static async Task<InteractionSettingsCommandResponse> SendAsync(Host client, InteractionSettingsCommandAction action, object data)
        {
            using (var responses = new EngineStateObserver<InteractionSettingsCommandResponse>(client.Context, "signal.interactionsettings.response"))
            {
                var deadline = DateTime.UtcNow.AddSeconds(10);
                while (DateTime.UtcNow < deadline)
                {
                    var id = "test-" + Interlocked.Increment(ref _lastId);
                    var answered = new TaskCompletionSource<InteractionSettingsCommandResponse>();
                    EventHandler<EngineStateValue<InteractionSettingsCommandResponse>> onChanged = (sender, value) =>
                    {
                        if (value.IsValid && value.Value != null && value.Value.CommandId == id)
                        {
                            answered.TrySetResult(value.Value);
                        }
                    };
                    responses.Changed += onChanged;
                    try
                    {
                        await client.Context.SetStateAsync("signal.interactionsettings.command", new InteractionSettingsCommand(id, action, data));
                        if (await Task.WhenAny(answered.Task, Task.Delay(500)) == answered.Task)
                        {
                            return answered.Task.Result;
                        }
                    }
                    finally
                    {
                        responses.Changed -= onChanged;
                    }
                }
            }

            throw new TimeoutException("No response from the settings server");
        }

        [Fact]
        public async Task The_server_answers_a_get_and_a_set_command_with_the_response_state()
        {
            var store = new InMemorySettingsProvider();
            var settings = TestSupport.CreateUserSettings(store);
            settings.Pointers.SingleMonitorMouseWarp.Enabled = true;
            using (var serverHost = new Host())
            using (var clientHost = new Host())
            using (var wrapper = new UserSettingsWrapper(settings))
            using (var server = new InteractionSettingsIpcServer(serverHost.Context, wrapper, new NoAvailability()))
            {
                server.Run();
                try
                {
                    var get = await SendAsync(clientHost, InteractionSettingsCommandAction.GetValue, MouseWarpEnabledKey);
                    Assert.Equal(InteractionSettingsCommandResult.Success, get.Result);
                    Assert.Equal("True", get.ResponseData);

                    var set = await SendAsync(clientHost, InteractionSettingsCommandAction.SetValue, new KeyValue { key = MouseWarpEnabledKey, value = "False" });
                    Assert.Equal(InteractionSettingsCommandResult.Success, set.Result);
                    Assert.False(settings.Pointers.SingleMonitorMouseWarp.Enabled);

                    var unknown = await SendAsync(clientHost, InteractionSettingsCommandAction.GetValue, "no.such.setting");
                    Assert.Equal(InteractionSettingsCommandResult.FailedToExecuteCommand, unknown.Result);
                }
                finally
                {
                    server.Halt();
                }
            }
        }
    }
}
