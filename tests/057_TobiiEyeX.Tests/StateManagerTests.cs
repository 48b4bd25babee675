using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tobii.EyeX.Common;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Framework.States.Helpers;
using Xunit;

namespace Tobii.EyeX.Framework.Tests
{
    public class StateManagerTests
    {
        private class NoInstrumentation : IInstrumentation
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

        private class ModelName : ValueStateComponentBase
        {
            private readonly bool _eligible;

            public ModelName(StateComponentRank rank, string name, bool eligible)
            {
                Rank = (int)rank;
                _eligible = eligible;
                AddValueByGetter("eyeTracking.info.modelname", _ => name);
            }

            public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError)
            {
                evaluationError = null;
                return _eligible;
            }
        }

        private class NeedsModelName : IComposedStateComponent
        {
            public IEnumerable<PropertyPath> NeedsPaths => new[] { new PropertyPath("eyeTracking.info.modelname") };
            public IEnumerable<PropertyPath> ComponentForPaths => new[] { new PropertyPath("app.modelname") };
            public bool ResolveDependencies() => true;
        }

        [Fact]
        public async Task A_set_value_is_kept_at_its_path_and_reaches_the_observers_of_that_path_only()
        {
            var manager = new StateManager(new NoInstrumentation());
            var store = new SimpleInMemoryStateStore(manager, false);
            store.AddPath("eyeTracking");
            manager.AddProvider(store);
            manager.AddObserver(store);
            var observer = new Observer("eyeTracking.state");
            var other = new Observer("userPresence");
            manager.AddObserver(observer);
            manager.AddObserver(other);

            await manager.SetState(StateBag.CreateForValue("eyeTracking.state", 5));

            Assert.Equal(5, (await manager.GetState("eyeTracking.state")).GetValue<int>("eyeTracking.state"));
            Assert.Same(observer.Changed.Task, await Task.WhenAny(observer.Changed.Task, Task.Delay(5000)));
            Assert.Equal(5, observer.Changed.Task.Result.GetValue<int>("eyeTracking.state"));
            Assert.False(other.Changed.Task.IsCompleted);
        }

        [Fact]
        public async Task A_path_whose_only_provider_serves_a_part_of_it_gives_that_part()
        {
            var manager = new StateManager(new NoInstrumentation());
            var store = new SimpleInMemoryStateStore(manager, false);
            store.AddPath("eyeTracking.state");
            manager.AddProvider(store);
            manager.AddObserver(store);

            await manager.SetState(StateBag.CreateForValue("eyeTracking.state", 5));

            Assert.Equal(5, (await manager.GetState("eyeTracking")).GetValue<int>("eyeTracking.state"));
        }

        [Fact]
        public async Task A_subscriber_keeps_getting_values_after_another_subscriber_of_the_same_observable_leaves()
        {
            var manager = new StateManager(new NoInstrumentation());
            var observable = manager.CreateSimpleStateChangedObservable<int>("eyeTracking.state");
            var received = new TaskCompletionSource<int>();
            var leaving = observable.Subscribe(_ => { });
            using (observable.Subscribe(value => received.TrySetResult(value)))
            {
                leaving.Dispose();

                await manager.SetState(StateBag.CreateForValue("eyeTracking.state", 5));

                Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(5000)));
                Assert.Equal(5, received.Task.Result);
            }
        }

        [Theory]
        [InlineData(true, "specialized")]
        [InlineData(false, "generic")]
        public async Task The_highest_ranked_eligible_component_provides_a_needed_path(bool specializedEligible, string expected)
        {
            var components = new StateComponentManager(new StateManager(new NoInstrumentation()));
            components.RegisterProviderComponent(new ModelName(StateComponentRank.Generic, "generic", true));
            components.RegisterProviderComponent(new ModelName(StateComponentRank.Specialized, "specialized", specializedEligible));

            Assert.True(components.Resolve(new NeedsModelName(), out _));

            Assert.Equal(expected, (await components.GetState("eyeTracking.info.modelname")).GetValue<string>("eyeTracking.info.modelname"));
        }
    }
}
