/*
 * Maps each brandable feature to the settings type that availability constraints are attached to.
 * ApplyBrandingConfigConstraints uses this to hide and disable unavailable features. Seven
 * features have a mapping, and JustType, Presence and Moonshot3 map to their own settings types.
 * Any other value throws instead of returning null, so a newly added feature fails loudly until it
 * is mapped here.
 */
using System;
using Tobii.EyeX.Branding.Framework;
using Tobii.EyeX.Interaction.Settings.Configuration.JustType;
using Tobii.EyeX.Interaction.Settings.Configuration.Moonshot;
using Tobii.EyeX.Interaction.Settings.Configuration.Presence;
using Tobii.EyeX.Interaction.Settings.Configuration.WindowsCore.ActionCenter;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Core.Settings.AvailabilityControl
{
    public static class BrandableFeatureExtensions
    {
        public static Type GetCorrespondingTypeForFeature(this BrandableFeature feature)
        {
            switch (feature)
            {
                case BrandableFeature.JustType:
                    return typeof (JustTypeSettings);
                case BrandableFeature.Presence:
                    return typeof (PresenceSettings);
                case BrandableFeature.Moonshot3:
                    return typeof (MoonshotSettings);
                case BrandableFeature.ActionCenter:
                    // ActionCenter is represented by the notification-dismiss settings type.
                    return typeof (NotificationDismissSettings);
                case BrandableFeature.TurnOnDisplay:
                    return typeof(TurnOnDisplaySettings);
                case BrandableFeature.Security:
                    return typeof(SecuritySettings);
                case BrandableFeature.BetaMode:
                    return typeof(BetaModeSettings);
                default:
                    // The exception message includes the unmapped feature value.
                    throw new NotImplementedException(string.Format("Brandable feature has no assigned type: {0}", feature));
            }
        }
    }
}
