/*
 * Stores four settings for a screen-breaks feature as strings under fixed keys: an on/off flag,
 * two millisecond values and a test flag. Its attributes gate it on a license, mapping failure to
 * NotAvailable, and on the UserPresence device capability.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Screentime
{
    [LicenseConstraint(LicenseGuid = "00f9d503-343e-472a-8d80-a236b60b58e7", TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.UserPresence)]
    public class ScreenBreaksSettings : SettingsBase, IFeatureSettings {

        public ScreenBreaksSettings(SettingsRoot root) : base(root) { }
        public ScreenBreaksSettings() : base(null) { }

        [Setting("True")]
        public Boolean Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(), "Enabled"); }
        }

        /// <summary>
        /// The default 60000, read as milliseconds, is one minute. It is parsed with
        /// Convert.ToInt32 and written with ToString(), both in the current culture, so the two
        /// sides use the same format.
        /// </summary>
        [Setting("60000")]
        public Int32 UpdateIntervalMilliseconds
        {
            get { return Convert.ToInt32(GetPropertyValue("UpdateIntervalMilliseconds")); }
            set { SetPropertyValue(value.ToString(), "UpdateIntervalMilliseconds"); }
        }

        /// <summary>
        /// The default 240000 ms is four minutes, four times the default update interval. No code
        /// here enforces any relation between the two values.
        /// </summary>
        [Setting("240000")]
        public Int32 BreakThresholdMilliseconds
        {
            get { return Convert.ToInt32(GetPropertyValue("BreakThresholdMilliseconds")); }
            set { SetPropertyValue(value.ToString(), "BreakThresholdMilliseconds"); }
        }

        /// <summary>
        /// Defaults to "False", unlike Enabled. A stored value that is not true/false text makes
        /// the getter throw.
        /// </summary>
        [Setting("False")]
        public Boolean TestEnabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("TestEnabled")); }
            set { SetPropertyValue(value.ToString(), "TestEnabled"); }
        }

    }
}
