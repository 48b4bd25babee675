/*
 * Stores settings for dismissing notifications: an on/off flag and two inflate sizes in pixels
 * that can be read and written, plus three highlight values that have only getters. Each value is
 * kept as a string under a fixed key. Reads use Int32.Parse and Boolean.Parse, which throw on null
 * or malformed text, and writes use the invariant culture.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.WindowsCore.ActionCenter
{
    [LicenseConstraint(LicenseGuid = "2525f8cc-c294-482d-a136-f62242a6aad0", TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.NotAvailable)]
    public class NotificationDismissSettings : SettingsBase, IFeatureSettings
    {
        public NotificationDismissSettings(SettingsRoot settingsRoot) : base(settingsRoot) { }

        [Setting("False")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture), "Enabled"); }
        }

        /// <summary>
        /// The key string matches the property name letter for letter. Renaming one without the
        /// other would change which stored value is read.
        /// </summary>
        [Setting("50")]
        public int InflateWidthAreaPx
        {
            get { return Int32.Parse(GetPropertyValue("InflateWidthAreaPx")); }
            set { SetPropertyValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture), "InflateWidthAreaPx"); }
        }

        /// <summary>
        /// The key is spelled InflateHeigthAreaPx, exactly like the property, and must stay spelled
        /// that way to reach the same stored value.
        /// </summary>
        [Setting("20")]
        public int InflateHeigthAreaPx
        {
            get { return Int32.Parse(GetPropertyValue("InflateHeigthAreaPx")); }
            set { SetPropertyValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture), "InflateHeigthAreaPx"); }
        }

        /// <summary>
        /// This class has no setter for the value. It reads whatever the root holds, with "True" as
        /// the declared default.
        /// </summary>
        [Setting("True")]
        public bool HighlightEnabled
        {
            // Boolean.Parse accepts "True" or "False" in any letter case with surrounding
            // whitespace, and throws on null or other text.
            get { return Boolean.Parse(GetPropertyValue("HighlightEnabled")); }
        }

        [Setting("300")]
        public int HighlightDelayMs
        {
            // Int32.Parse throws on a null or non-numeric stored value rather than falling back to
            // the "300" default.
            get { return Int32.Parse(GetPropertyValue("HighlightDelayMs")); }
        }

        [Setting("500")]
        public int HighlightRelaxationTimeMs
        {
            get { return Int32.Parse(GetPropertyValue("HighlightRelaxationTimeMs")); }
        }
    }
}
