/*
 * Stores settings for an action center focus feature as strings under fixed keys: an on/off flag,
 * two delays and a mask flag. Writes format with the invariant culture. Integer reads use
 * Int32.Parse, which, unlike Convert.ToInt32, throws ArgumentNullException when the stored value
 * is null. The class has only a root-taking constructor and is gated by a license condition alone.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.WindowsCore.ActionCenter
{
    [LicenseConstraint(LicenseGuid = "003eb4b2-be41-40a8-9546-14ac91952709", TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    public class ActionCenterFocusSettings : SettingsBase, IFeatureSettings
    {
        public ActionCenterFocusSettings(SettingsRoot root) : base(root) { }

        [Setting("False")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            // bool.ToString ignores the format provider, so this still writes "True" or "False".
            set { SetPropertyValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture), "Enabled"); }
        }

        [Setting("150")]
        public int GazeAwareDelay
        {
            // Int32.Parse uses the current culture while the setter writes invariant text. For
            // plain digit strings such as the default "150", both agree.
            get { return Int32.Parse(GetPropertyValue("GazeAwareDelay")); }
            set { SetPropertyValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture), "GazeAwareDelay"); }
        }

        [Setting("1500")]
        public int IgnoreFocusGazeAfterKeyboardDelay
        {
            get { return Int32.Parse(GetPropertyValue("IgnoreFocusGazeAfterKeyboardDelay")); }
            set { SetPropertyValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture), "IgnoreFocusGazeAfterKeyboardDelay"); }
        }

        /// <summary>
        /// Defaults to "False". A stored value that is not true/false text makes the getter throw
        /// FormatException.
        /// </summary>
        [Setting("False")]
        public bool UseMasks
        {
            get { return Convert.ToBoolean(GetPropertyValue("UseMasks")); }
            set { SetPropertyValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture), "UseMasks"); }
        }


    }
}
