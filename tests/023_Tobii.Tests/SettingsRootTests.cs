using System.Collections.Generic;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Settings.Configuration.Pointers;
using Tobii.EyeX.Interaction.Settings.Configuration.PrecisionTouchpad;
using Tobii.EyeX.Interaction.Settings.Configuration.Presence;
using Tobii.EyeX.Interaction.Settings.Framework;
using Xunit;

namespace Tobii.EyeX.Interaction.Settings.Tests
{
    public class SettingsRootTests
    {
        private sealed class TestSettings : SettingsRoot
        {
            public TestSettings(ISettingsProvidersFactory factory) : base(factory)
            {
                Pointers = new PointersSettings(this);
                Presence = new PresenceSettings(this);
                PrecisionTouchpad = new PrecisionTouchpadSettings(this);
                TurnOnDisplay = new TurnOnDisplaySettings(this);
                TurnOffDisplay = new TurnOffDisplaySettings(this);
            }

            public PointersSettings Pointers { get; }
            public PresenceSettings Presence { get; }
            public PrecisionTouchpadSettings PrecisionTouchpad { get; }
            public TurnOnDisplaySettings TurnOnDisplay { get; }
            public TurnOffDisplaySettings TurnOffDisplay { get; }
        }

        private sealed class Providers : ISettingsProvidersFactory
        {
            private readonly ISettingsProvider[] _providers;
            public Providers(params ISettingsProvider[] providers) { _providers = providers; }
            public ISettingsProvider[] CreatePrioritizedProviders() => _providers;
        }

        [Fact]
        public void SettingIsStoredUnderItsTreeKeyAndAnOutsideChangeIsSeenAndRaisesSettingsUpdated()
        {
            var store = new InMemorySettingsProvider();
            var settings = new TestSettings(new Providers(store));

            Assert.False(settings.Pointers.AccelerationEnabled);
            settings.Pointers.AccelerationEnabled = true;
            Assert.Equal("True", store.Get("GX.Pointers.AccelerationEnabled"));
            Assert.True(settings.Pointers.AccelerationEnabled);

            SettingsUpdatedEventArgs updated = null;
            settings.SettingsUpdated += (sender, args) => { updated = args; return Task.CompletedTask; };
            store.Set("GX.Pointers.AccelerationEnabled", "False");
            Assert.Equal("False", updated.ChangedSettings["GX.Pointers.AccelerationEnabled"]);
            Assert.False(settings.Pointers.AccelerationEnabled);
        }

        [Fact]
        public void UnsignedSettingAbove65535ReadsBackAsSet()
        {
            var settings = new TestSettings(new Providers(new InMemorySettingsProvider()));

            settings.PrecisionTouchpad.EyeTouchWarp.SmoothingFilterCutDistanceInPixels = 70000;

            Assert.Equal(70000u, settings.PrecisionTouchpad.EyeTouchWarp.SmoothingFilterCutDistanceInPixels);
        }

        [Fact]
        public void BrandingValueUnderSecondaryKeyOverridesTheDefault()
        {
            var branding = new BrandingConfigSettingsProvider(new Dictionary<string, string> { { "_presence_dimscreen_enabled", "False" } });
            var settings = new TestSettings(new Providers(new InMemorySettingsProvider(), branding));

            Assert.False(settings.Presence.DimScreen.Enabled);
            Assert.True(settings.Presence.StayAwake.Enabled);
        }

        [Fact]
        public void BrandingDefaultOfTurnOffDisplayLeavesTurnOnDisplayAsItsOwn()
        {
            var branding = new BrandingConfigSettingsProvider(new Dictionary<string, string> { { "_presence_turnoffdisplay_enabled", "False" } });
            var settings = new TestSettings(new Providers(new InMemorySettingsProvider(), branding));

            Assert.False(settings.TurnOffDisplay.Enabled);
            Assert.True(settings.TurnOnDisplay.Enabled);
        }
    }
}
