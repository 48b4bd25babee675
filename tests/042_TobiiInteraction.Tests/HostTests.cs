using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Client.Interop;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.Mathematics;
using Xunit;

// The engine stand-in is one store for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tobii.Interaction.Tests
{
    /// <summary>
    /// A host on the in-process engine of stubs/Tobii.EyeX.Client.Interop.
    /// </summary>
    public class HostTests
    {
        private static async Task<T> Within<T>(Task<T> task)
        {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(10000)));
            return task.Result;
        }

        [Fact]
        public async Task A_gaze_point_published_by_the_engine_reaches_the_gaze_point_stream()
        {
            using (var host = new Host())
            {
                var received = new TaskCompletionSource<Tuple<double, double, double>>();
                host.Streams.CreateGazePointDataStream().GazePoint((x, y, timestamp) => received.TrySetResult(Tuple.Create(x, y, timestamp)));

                // The stream's global interactor is committed when it gets its first subscriber.
                var sample = new GazePointDataEventParams { GazePointDataMode = GazePointDataMode.LightlyFiltered, X = 640, Y = 360, Timestamp = 12.5 };
                var deadline = DateTime.UtcNow.AddSeconds(10);
                while (Engine.RaiseEvent(BehaviorType.GazePointData, null, sample, 100.0) == 0 && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(20);
                }

                Assert.Equal(Tuple.Create(640.0, 360.0, 12.5), await Within(received.Task));
            }
        }

        [Fact]
        public async Task An_agents_interactor_under_a_query_is_committed_and_gets_the_gaze_events()
        {
            using (var host = new Host())
            {
                var agent = host.InitializeVirtualInteractorAgent("4711", "buttons");
                var inside = agent.AddInteractorFor(new Rectangle(100, 100, 200, 50));
                var outside = agent.AddInteractorFor(new Rectangle(2000, 100, 200, 50));
                var gazed = new TaskCompletionSource<string>();
                inside.WithGazeAware().HasGaze(id => gazed.TrySetResult(id));
                outside.WithGazeAware().HasGaze(id => gazed.TrySetResult(id));

                Assert.Equal(1, Engine.SendQuery(new Rect { X = 0, Y = 0, Width = 1000, Height = 1000 }, new[] { "4711" }));
                var deadline = DateTime.UtcNow.AddSeconds(10);
                while (Engine.RaiseEvent(BehaviorType.GazeAware, "buttons/" + inside.Id, new GazeAwareEventParams { HasGaze = 1 }) == 0 && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(20);
                }

                Assert.Equal(0, Engine.RaiseEvent(BehaviorType.GazeAware, "buttons/" + outside.Id, new GazeAwareEventParams { HasGaze = 1 }));
                Assert.Equal(inside.Id, await Within(gazed.Task));
            }
        }

        [Fact]
        public void An_agent_removed_while_another_agent_of_its_process_stays_can_be_added_again()
        {
            using (var host = new Host())
            {
                host.InitializeVirtualInteractorAgent("4711", "toolbar");
                var panel = host.InitializeVirtualInteractorAgent("4711", "panel");

                host.RemoveInteractorAgent(panel);

                Assert.Null(Record.Exception(() => host.AddInteractorAgent(panel)));
            }
        }

        [Fact]
        public void A_cleared_agents_interactors_are_deleted_from_the_engine_by_the_next_query()
        {
            using (var host = new Host())
            {
                var agent = host.InitializeVirtualInteractorAgent("4711", "menu");
                var item = agent.AddInteractorFor(new Rectangle(100, 100, 200, 50));
                item.WithGazeAware();

                Assert.Equal(1, Engine.SendQuery(new Rect { X = 0, Y = 0, Width = 1000, Height = 1000 }, new[] { "4711" }));
                var deadline = DateTime.UtcNow.AddSeconds(10);
                while (Engine.RaiseEvent(BehaviorType.GazeAware, "menu/" + item.Id, new GazeAwareEventParams { HasGaze = 1 }) == 0 && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(20);
                }
                Assert.NotEqual(0, Engine.RaiseEvent(BehaviorType.GazeAware, "menu/" + item.Id, new GazeAwareEventParams { HasGaze = 1 }));

                agent.Clear();

                Assert.Equal(1, Engine.SendQuery(new Rect { X = 0, Y = 0, Width = 1000, Height = 1000 }, new[] { "4711" }));
                deadline = DateTime.UtcNow.AddSeconds(10);
                while (Engine.RaiseEvent(BehaviorType.GazeAware, "menu/" + item.Id, new GazeAwareEventParams { HasGaze = 1 }) != 0 && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(20);
                }

                Assert.Equal(0, Engine.RaiseEvent(BehaviorType.GazeAware, "menu/" + item.Id, new GazeAwareEventParams { HasGaze = 1 }));
            }
        }

        [Fact]
        public async Task A_device_status_observer_sees_the_status_change_the_engine_makes()
        {
            Engine.SetState(StatePaths.EyeTrackingState, EyeTrackingDeviceStatus.Configuring);
            using (var host = new Host())
            using (var observer = host.States.CreateEyeTrackingDeviceStatusObserver())
            {
                var configuring = new TaskCompletionSource<bool>();
                var tracking = new TaskCompletionSource<bool>();
                observer.Changed += (sender, value) =>
                {
                    if (value.IsValid && value.Value == EyeTrackingDeviceStatus.Configuring) configuring.TrySetResult(true);
                    if (value.IsValid && value.Value == EyeTrackingDeviceStatus.Tracking) tracking.TrySetResult(true);
                };
                if (observer.CurrentValue != null && observer.CurrentValue.IsValid && observer.CurrentValue.Value == EyeTrackingDeviceStatus.Configuring)
                {
                    configuring.TrySetResult(true);
                }
                await Within(configuring.Task);

                Engine.SetState(StatePaths.EyeTrackingState, EyeTrackingDeviceStatus.Tracking);

                Assert.True(await Within(tracking.Task));
                Assert.Equal(EyeTrackingDeviceStatus.Tracking, observer.CurrentValue.Value);
            }
        }

        [Fact]
        public async Task A_profile_command_changes_the_engines_current_profile_and_an_unknown_profile_fails()
        {
            Engine.SetState(StatePaths.EyeTrackingProfiles, new[] { "Default", "Reading" });
            Engine.SetState(StatePaths.EyeTrackingCurrentProfileName, "Default");
            using (var host = new Host())
            {
                await Within(host.Commands.Profile.SetCurrentAsync("Reading").ContinueWith(t => t));

                Assert.Equal("Reading", (await Within(host.States.GetUserProfileNameAsync())).Value);

                var failed = await Within(host.Commands.Profile.SetCurrentAsync("Unknown").ContinueWith(t => t));
                Assert.Equal(ResultCode.NotFound, Assert.IsType<InteractionApiException>(failed.Exception.InnerException).Result);
            }
        }
    }
}
