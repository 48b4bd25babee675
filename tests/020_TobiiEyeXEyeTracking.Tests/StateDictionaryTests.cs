using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common;
using Tobii.EyeX.EyeTracking.StateComponents;
using Tobii.EyeX.Framework.States;
using Xunit;

namespace Tobii.EyeX.EyeTracking.Tests
{
    /// <summary>
    /// The stored dictionaries behind the tracking space settings (mappings, spaces, geometries), kept as the selected
    /// monitor provider keeps them: written through and reloaded on read.
    /// </summary>
    public class StateDictionaryTests
    {
        private const string Path = "global.trackingSpaces.mappings";

        private static StateManager CreateStateManager()
        {
            var stateManager = new StateManager(new WindowsInstrumentation());
            var store = new SimpleInMemoryStateStore(stateManager, false);
            store.AddPath("global");
            stateManager.AddProvider(store);
            stateManager.AddObserver(store);
            return stateManager;
        }

        private static IPropertyBag Primary(string monitor) => new PropertyBagBuilder().Add("primary", monitor).Build();

        [Fact]
        public void StoredSettingsThatCannotAllBeReadAreNotOverwritten()
        {
            var stateManager = CreateStateManager();
            stateManager.SetState(StateBag.CreateForValue(Path, new PropertyBagBuilder()
                .Add("tracker1", Primary("MONITOR1"))
                .Add("tracker2", "MONITOR2")
                .Build())).Wait();

            new StateDictionary<IPropertyBag>(Path, stateManager, stateManager, true, true);

            Assert.Equal("MONITOR1", stateManager.GetStateValue<IPropertyBag>(Path).GetValue<IPropertyBag>("tracker1").GetValue<string>("primary"));
        }

        [Fact]
        public void WriteKeepsWhatAnotherWriterStoredMeanwhile()
        {
            var stateManager = CreateStateManager();
            var mappings = new StateDictionary<IPropertyBag>(Path, stateManager, stateManager, true, true);
            stateManager.AddObserver(mappings);
            mappings["tracker1"] = Primary("MONITOR1");

            stateManager.SetState(StateBag.CreateForValue(Path, new PropertyBagBuilder()
                .Add("tracker1", Primary("MONITOR1"))
                .Add("tracker2", Primary("MONITOR2"))
                .Build())).Wait();
            mappings["tracker3"] = Primary("MONITOR3");

            var stored = stateManager.GetStateValue<IPropertyBag>(Path);
            Assert.Equal("MONITOR2", stored.GetValue<IPropertyBag>("tracker2").GetValue<string>("primary"));
            Assert.Equal("MONITOR3", stored.GetValue<IPropertyBag>("tracker3").GetValue<string>("primary"));
        }
    }
}
