/*
 * Holds one on/off flag for the peeker map. Its attributes combine display-configuration, license
 * and display-status constraints with a check that the tracking device can enable user presence or
 * presence. The value is kept as a string in SettingsBase.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Presence
{
    [DisplayConfigConstraint(DisplayConfig = DisplayConfig.OneDisplayOrOneGroup | DisplayConfig.NoScreenDuplicatingOrOnlyGroupScreenDuplicating)]
    [LicenseConstraint(LicenseGuid = "5163f8c8-027e-4431-852c-6bcd7049dfe0", TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.NotAvailable)]
    [DisplayStatusConstraint(DisplayStatus = DisplayStatus.On, TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.Disabled)]
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.UserPresence | DeviceCapability.Presence)]
    public class PeekerMapSettings : SettingsBase, IFeatureSettings
    {
        /// <summary>
        /// This is the only constructor, so an instance cannot be created without passing a root.
        /// </summary>
        public PeekerMapSettings(SettingsRoot root) : base(root)
        {
        }

        [Setting("False")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString()); }
        }
    }
}
