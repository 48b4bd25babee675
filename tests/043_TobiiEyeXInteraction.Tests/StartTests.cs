using System;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Bootstrapping;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.FeatureToggling;
using Tobii.EyeX.Interaction.Foundation.Settings;
using Tobii.EyeX.Interaction.Modules.AmbientLightLevelLogger;
using Tobii.EyeX.Interaction.Modules.BatterySaver;
using Tobii.EyeX.Interaction.Modules.FoveatedPrivacy;
using Tobii.EyeX.Interaction.Modules.KeyboardLight;
using Tobii.EyeX.Interaction.Modules.NotificationArea;
using Tobii.EyeX.Interaction.Modules.Pointers;
using Tobii.EyeX.Interaction.Modules.Presence;
using Tobii.EyeX.Interaction.Modules.ScreenTime;
using Tobii.EyeX.Interaction.Modules.VCam;
using Tobii.EyeX.Interaction.Modules.WindowsCore;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Statistics;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tobii.EyeX.Interaction.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task Foveated_privacy_runs_only_while_eye_tracking_is_available()
        {
            foreach (var available in new[] { false, true })
            {
                var app = new AppUnderTest();
                app.EyeTracking.Connected = available;
                app.Container.Resolve<IUserSettings>().Security.FoveatedPrivacy.Enabled = true;

                var toggler = app.Container.Resolve<IFeatureToggler>();
                app.Container.Resolve<IAvailabilityController>().InitializeWithSettingsTypes(app.Container.Resolve<IUserSettings>());
                app.Container.Resolve<FoveatedPrivacyModule>().RegisterFeaturesIn(toggler);
                await toggler.Run();

                Assert.Equal(available, app.Container.Resolve<FoveatedPrivacyFeature>().IsRunning);
                Assert.Equal(available, app.Lens.Shown);
            }
        }

        [Fact]
        public async Task Event_recorder_service_records_only_the_keys_its_settings_enable()
        {
            var app = new AppUnderTest();
            var recorded = new System.Collections.Generic.List<string>();
            var service = new EventRecorderService(app.Container.Resolve<IExtendedSettings>(), Recorder(recorded));

            await service.Run();
            EventRecorder.Record(EventRecorderKey.MouseMove);
            EventRecorder.Record("touchpad.ptpdriver.event");
            await service.Halt();
            EventRecorder.Record("touchpad.ptpdriver.event");

            Assert.Equal(new[] { "touchpad.ptpdriver.event" }, recorded);
        }

        /// <summary>
        /// A statistics recorder keeping the keys recorded.
        /// </summary>
        private static IStatisticsRecorder Recorder(System.Collections.Generic.List<string> keys)
        {
            return new Castle.DynamicProxy.ProxyGenerator().CreateInterfaceProxyWithoutTarget<IStatisticsRecorder>(new KeepKeys(keys));
        }

        private sealed class KeepKeys : Castle.DynamicProxy.IInterceptor
        {
            private readonly System.Collections.Generic.List<string> _keys;
            public KeepKeys(System.Collections.Generic.List<string> keys) { _keys = keys; }

            public void Intercept(Castle.DynamicProxy.IInvocation invocation)
            {
                if (invocation.Method.Name == nameof(IStatisticsRecorder.Record))
                {
                    _keys.Add((string)invocation.Arguments[0]);
                }
            }
        }
    }
}
