/*
 * Hands both battery saver features to the feature toggler. Each is paired with a selector for its
 * own user setting: BatterySaver for the mode feature and BatterySaverNotification for the
 * notification feature.
 */
using System.Linq.Expressions;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.FeatureToggling;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Modules.BatterySaver
{
    public sealed class BatterySaverModule : IModule
    {
        private readonly BatterySaverFeature _batterySaverFeature;
        private readonly BatterySaverNotificationFeature _batterySaverNotificationFeature;

        public BatterySaverModule(BatterySaverFeature batterySaverFeature, BatterySaverNotificationFeature batterySaverNotificationFeature)
        {
            _batterySaverFeature = batterySaverFeature;
            _batterySaverNotificationFeature = batterySaverNotificationFeature;
        }

        public void RegisterFeaturesIn(IFeatureToggler featureToggler)
        {
            featureToggler.RegisterRunnable(_batterySaverFeature, (IUserSettings settings) => { return settings.BatterySaver; }, null);
            // The notification feature reads the mode feature's IsRunning, so these two
            // registrations are linked through that shared instance.
            featureToggler.RegisterRunnable(_batterySaverNotificationFeature, (IUserSettings settings) => { return settings.BatterySaverNotification; }, null);
        }
    }
}
