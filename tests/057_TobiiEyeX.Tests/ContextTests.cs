using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Tobii.EyeX.Client;
using Tobii.EyeX.Client.Interop;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;
using Xunit;
using Environment = Tobii.EyeX.Client.Environment;

namespace Tobii.EyeX.Client.Tests
{
    /// <summary>
    /// The client library on the in-process engine of stubs/Tobii.EyeX.Client.Interop.
    /// </summary>
    public class ContextTests
    {
        private static async Task<T> Within<T>(Task<T> task)
        {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(5000)));
            return task.Result;
        }

        [Fact]
        public async Task A_state_set_by_one_context_reaches_the_state_changed_handler_of_another()
        {
            using (Environment.Initialize())
            using (var observing = new Context(false))
            using (var setting = new Context(false))
            {
                observing.EnableConnection();
                setting.EnableConnection();
                var received = new TaskCompletionSource<EyeTrackingDeviceStatus>();
                observing.RegisterStateChangedHandler(StatePaths.EyeTrackingState, data =>
                {
                    EyeTrackingDeviceStatus status;
                    if (data.GetDataAs<StateBag>().TryGetStateValue(StatePaths.EyeTrackingState, out status))
                    {
                        received.TrySetResult(status);
                    }
                });

                await setting.SetStateAsync(StatePaths.EyeTrackingState, EyeTrackingDeviceStatus.Tracking);

                Assert.Equal(EyeTrackingDeviceStatus.Tracking, await Within(received.Task));
                Assert.Equal(EyeTrackingDeviceStatus.Tracking, observing.GetState(StatePaths.EyeTrackingState).GetStateValueOrDefault<EyeTrackingDeviceStatus>(StatePaths.EyeTrackingState));
            }
        }

        [Fact]
        public async Task A_fractional_state_value_is_kept_as_a_number()
        {
            using (Environment.Initialize())
            using (var context = new Context(false))
            {
                context.EnableConnection();

                await context.SetStateAsync("eyeTracking.displaySize.width", 509.5f);

                Assert.Equal(509.5, context.GetState("eyeTracking.displaySize.width").GetStateValueOrDefault<double>("eyeTracking.displaySize.width"));
            }
        }

        [Fact]
        public async Task A_query_is_answered_with_a_snapshot_whose_interactor_then_gets_the_engine_events()
        {
            using (Environment.Initialize())
            using (var context = new Context(false))
            {
                context.EnableConnection();
                var events = new TaskCompletionSource<InteractionEvent>();
                context.RegisterEventHandler(e => events.TrySetResult(e));
                var committed = new TaskCompletionSource<ResultCode>();
                context.RegisterQueryHandlerForCurrentProcess(query =>
                {
                    var snapshot = context.CreateSnapshotForQuery(query);
                    var interactor = snapshot.CreateInteractor("button", Literals.RootId, query.WindowIds.Single());
                    interactor.CreateBounds(BoundsType.Rectangular).SetRectangularData(query.GetBoundsRect().Value);
                    var gazeAware = new GazeAwareParams { GazeAwareMode = GazeAwareMode.Normal };
                    interactor.CreateGazeAwareBehavior(ref gazeAware);
                    snapshot.CommitAsync(data =>
                    {
                        ResultCode result;
                        data.TryGetResultCode(out result);
                        committed.TrySetResult(result);
                    });
                });

                var bounds = new Rect { X = 10, Y = 20, Width = 100, Height = 50 };
                Assert.Equal(0, Engine.RaiseEvent(BehaviorType.GazeAware, "button", new GazeAwareEventParams { HasGaze = 1 }));
                Assert.Equal(1, Engine.SendQuery(bounds, new[] { "4711" }, Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture)));
                Assert.Equal(ResultCode.Ok, await Within(committed.Task));
                Assert.Equal(1, Engine.RaiseEvent(BehaviorType.GazeAware, "button", new GazeAwareEventParams { HasGaze = 1 }));

                var @event = await Within(events.Task);
                Assert.Equal("button", @event.InteractorId);
                GazeAwareEventParams gaze;
                Assert.True(@event.Behaviors.Single().TryGetGazeAwareEventParams(out gaze));
                Assert.Equal(1, gaze.HasGaze);
            }
        }

        [Fact]
        public void A_snapshot_copied_from_one_whose_interactor_has_a_mask_keeps_that_mask()
        {
            using (Environment.Initialize())
            using (var context = new Context(false))
            {
                var source = context.CreateSnapshot();
                var masked = source.CreateInteractor("window", Literals.RootId, "4711");
                masked.CreateBounds(BoundsType.Rectangular).SetRectangularData(new Rect { X = 10, Y = 20, Width = 40, Height = 50 });
                masked.CreateMask(MaskType.Default, 4, 5, new byte[] { 0x9F, 0x0F, 0x60 });

                var copy = context.CreateSnapshot();
                copy.CopyContentFrom(source);

                var mask = copy.Interactors.Single().Mask;
                Assert.NotNull(mask);
                Assert.Equal(4, mask.ColumnCount);
                Assert.Equal(5, mask.RowCount);
                Assert.Equal(new byte[] { 0x9F, 0x0F, 0x60 }, mask.Data);
            }
        }

        [Fact]
        public async Task Setting_a_state_before_connecting_fails_with_the_engines_result()
        {
            using (Environment.Initialize())
            using (var context = new Context(false))
            {
                var error = await Assert.ThrowsAsync<InteractionApiException>(() => context.SetStateAsync(StatePaths.EyeTrackingState, 1));

                Assert.Equal(ResultCode.NotConnected, error.Result);
            }
        }
    }
}
