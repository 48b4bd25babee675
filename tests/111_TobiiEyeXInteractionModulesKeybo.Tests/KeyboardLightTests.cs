using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Moq;
using Tobii.EyeX.Interaction.Core.Constraints;
using Tobii.EyeX.Interaction.Foundation.FeatureToggling;
using Tobii.EyeX.Interaction.Foundation.Settings;
using Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade;
using Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Fakes;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Tech.NETCommon.Timing;
using Xunit;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Tests
{
    public class KeyboardLightModuleTests
    {
        private sealed class Providers : ISettingsProvidersFactory
        {
            private readonly ISettingsProvider _provider;
            public Providers(ISettingsProvider provider) { _provider = provider; }
            public ISettingsProvider[] CreatePrioritizedProviders() => new[] { _provider };
        }

        private static Dispatcher StartDispatcher()
        {
            Dispatcher dispatcher = null;
            using (var ready = new ManualResetEventSlim())
            {
                new Thread(() =>
                {
                    dispatcher = Dispatcher.CurrentDispatcher;
                    ready.Set();
                    Dispatcher.Run();
                }) { IsBackground = true }.Start();
                ready.Wait();
            }

            return dispatcher;
        }

        private static bool WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                {
                    return false;
                }

                Thread.Sleep(10);
            }

            return true;
        }

        [Fact]
        public async Task TheKeyboardLightFeatureTogglesWithItsSetting()
        {
            var settings = new UserSettings(new Providers(new InMemorySettingsProvider()));
            settings.KeyboardLightEffect.Keyboard.Enabled = true;
            var toggler = new FeatureToggler(settings, StartDispatcher(), new Timestamper(), Mock.Of<IAvailabilityController>());
            var feature = new KeyboardLightEmptyFeature();
            new KeyboardLightModule(feature).RegisterFeaturesIn(toggler);

            await toggler.Run();
            Assert.True(feature.IsRunning);

            settings.KeyboardLightEffect.Keyboard.Enabled = false;
            Assert.True(WaitUntil(() => !feature.IsRunning), "halted when the setting went off");

            settings.KeyboardLightEffect.Keyboard.Enabled = true;
            Assert.True(WaitUntil(() => feature.IsRunning), "running again when the setting went on");

            await toggler.Halt();
        }
    }

    public class BrightnessApiTests
    {
        [Fact]
        public void AMissingVendorLibraryLeavesTheApiUnloadedWithDefaults()
        {
            var info = new Mock<ILoadBrightnessApiInfo>();
            info.Setup(i => i.Path).Returns(Path.GetTempPath());
            info.Setup(i => i.DllName).Returns(Guid.NewGuid() + ".dll");
            info.Setup(i => i.Name).Returns("BrightnessControl");
            var api = new FxBrightnessControlApi(info.Object);

            api.Initialize();

            Assert.Empty(api.Zones);
            Assert.Equal(100, api.GlobalMaxBrightness);
            Assert.False(api.IsGoDarkEnabled);
        }

        [Fact]
        public void OnlyZonesWhoseLevelChangedAreSentAgain()
        {
            var cache = new ZoneBrightnessCache();
            cache.SetBrightnessToZones(new[] { new ZoneBrightness { ZoneID = 1, BrightnessLevel = 5 }, new ZoneBrightness { ZoneID = 2, BrightnessLevel = 5 } });

            var changed = cache.SetBrightnessToZones(new[] { new ZoneBrightness { ZoneID = 1, BrightnessLevel = 5 }, new ZoneBrightness { ZoneID = 2, BrightnessLevel = 7 } });
            Assert.Equal(new[] { 2 }, changed.Select(z => z.ZoneID));

            cache.ResetCache();
            Assert.Equal(2, cache.SetBrightnessToZones(new[] { new ZoneBrightness { ZoneID = 1, BrightnessLevel = 5 }, new ZoneBrightness { ZoneID = 2, BrightnessLevel = 7 } }).Count());
        }
    }
}
