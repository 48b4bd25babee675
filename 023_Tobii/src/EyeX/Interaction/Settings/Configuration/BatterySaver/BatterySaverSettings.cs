/*
 * Declares two settings groups under the same license constraint. One holds only a notification
 * switch. The other holds the battery-saver switch, a numeric threshold, a notification switch and
 * an Activated flag. No property keeps a field of its own: each reads its value as text from
 * SettingsBase under the property's name and converts it, and writes it back as text under that
 * same name.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.BatterySaver
{
    [LicenseConstraint(LicenseGuid = "825ea6c8-7794-49ed-a138-66eb9ccbb279", TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    public class BatterySaverNotificationSettings : SettingsBase, IModuleSettings
    {
        public BatterySaverNotificationSettings(SettingsRoot root): base(root)
        {

        }

        [Setting("True")]
        public virtual bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(), "Enabled"); }
        }
    }

    [LicenseConstraint(LicenseGuid = "825ea6c8-7794-49ed-a138-66eb9ccbb279", TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    public class BatterySaverSettings : SettingsBase, IModuleSettings
    {
        public BatterySaverSettings(SettingsRoot root): base(root)
        {

        }

        [Setting("False")]
        public virtual bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(), "Enabled"); }
        }

        [Setting("10")]
        public virtual int Threshold
        {
            // Convert.ToInt32 throws FormatException for text that is not a whole number and
            // OverflowException for a number outside the int range.
            get { return Convert.ToInt32(GetPropertyValue("Threshold")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Threshold"); }
        }

        [Setting("True")]
        public virtual bool NotificationEnabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("NotificationEnabled")); }
            set { SetPropertyValue(value.ToString(), "NotificationEnabled"); }
        }

        /// <summary>
        /// Activated is kept under its own key, separate from Enabled, so the two flags can hold
        /// different values.
        /// </summary>
        [Setting("False")]
        public virtual bool Activated
        {
            get { return Convert.ToBoolean(GetPropertyValue("Activated")); }
            set { SetPropertyValue(value.ToString(), "Activated"); }
        }
    }
}
