/*
 * Wires feature modules into the feature toggler after the container has been filled. It first
 * sets up the availability controller with the user settings, then resolves each module and lets
 * it register its runnables, and finally registers three standalone features. Each registration
 * pairs a runnable with a lambda that selects its settings section. The bootstrapper calls Run
 * during startup, before it starts the toggler.
 */
using System.Linq.Expressions;
using Castle.Windsor;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.FeatureToggling;
using Tobii.EyeX.Interaction.Foundation.Input;
using Tobii.EyeX.Interaction.Foundation.Input.Mouse;
using Tobii.EyeX.Interaction.Foundation.Settings;
using Tobii.EyeX.Interaction.Modules.AmbientLightLevelLogger;
using Tobii.EyeX.Interaction.Modules.BatterySaver;
using Tobii.EyeX.Interaction.Modules.Pointers;
using Tobii.EyeX.Interaction.Modules.Presence;
using Tobii.EyeX.Interaction.Modules.FoveatedPrivacy;
using Tobii.EyeX.Interaction.Modules.KeyboardLight;
using Tobii.EyeX.Interaction.Modules.NotificationArea;
using Tobii.EyeX.Interaction.Modules.ScreenTime;
using Tobii.EyeX.Interaction.Modules.VCam;
using Tobii.EyeX.Interaction.Modules.WindowsCore;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Experience.Logging.Abstractions.Statistics;

namespace Tobii.EyeX.Interaction.Bootstrapping
{
    public static class FeatureBootstrapper
    {
        /// <summary>
        /// Kept in a static field, so a second Run call replaces the stored controller.
        /// </summary>
        private static IAvailabilityController _availabilityController;

        public static void Run(IFeatureToggler featureToggler, WindsorContainer container, IStatisticsRecorder statisticsRecorder)
        {
            // The availability controller is initialized with the user settings before any module
            // or feature is registered.
            InitAvailabilityController(container);

            InitModules(featureToggler, container);

            InitFeatures(featureToggler, container);
        }

        private static void InitAvailabilityController(WindsorContainer container)
        {
            _availabilityController = container.Resolve<IAvailabilityController>();

            _availabilityController.InitializeWithSettingsTypes(container.Resolve<IUserSettings>());
        }

        private static void InitFeatures(IFeatureToggler featureToggler, IWindsorContainer container)
        {
            // Unlike the other registrations, this one passes a third lambda that reads
            // HideCursorWhenLookingAway, tying the runnable to that flag as well as to the
            // Pointers section.
            featureToggler.RegisterRunnable(
                container.Resolve<CursorConcealManager>(),
                settings => settings.Pointers,
                (settings, e) => settings.Pointers.HideCursorWhenLookingAway);

            featureToggler.RegisterRunnable(
                container.Resolve<GuestCalibrationLauncher>(),
                settings => settings.GuestCalibrationLauncherSettings);

            // The settings object is cast to IExtendedSettings to reach the EventRecorder section.
            // The cast throws InvalidCastException if the object passed in does not implement that
            // interface.
            featureToggler.RegisterRunnable(
                container.Resolve<EventRecorderService>(),
                settings => ((IExtendedSettings)settings).EventRecorder);
        }

        private static void InitModules(IFeatureToggler featureToggler, IWindsorContainer container)
        {
            var aggregatedAcquisitionProfile = container.Resolve<AggregatedAcquisitionProfile>();

            var pointersModule = container.Resolve<PointersModule>();
            // The pointers module is added as an acquirer to the aggregated profile. It is then
            // registered as a runnable tied to the Pointers settings.
            aggregatedAcquisitionProfile.AddAcquirer(pointersModule);

            featureToggler.RegisterRunnable(
                pointersModule,
                settings => settings.Pointers);

            // The remaining modules register their own features through RegisterFeaturesIn, in
            // this order.
            container.Resolve<BatterySaverModule>().RegisterFeaturesIn(featureToggler);
            container.Resolve<PresenceModule>().RegisterFeaturesIn(featureToggler);
            container.Resolve<WindowsCoreModule>().RegisterFeaturesIn(featureToggler);
            container.Resolve<ScreenTimeModule>().RegisterFeaturesIn(featureToggler);
            container.Resolve<KeyboardLightModule>().RegisterFeaturesIn(featureToggler);
            container.Resolve<NotificationAreaModule>().RegisterFeaturesIn(featureToggler);
            container.Resolve<AmbientLightLevelLoggerModule>().RegisterFeaturesIn(featureToggler);
            container.Resolve<VirtualCameraModule>().RegisterFeaturesIn(featureToggler);
            container.Resolve<FoveatedPrivacyModule>().RegisterFeaturesIn(featureToggler);
        }
    }
}
