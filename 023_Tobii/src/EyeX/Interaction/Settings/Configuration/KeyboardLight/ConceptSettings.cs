/*
 * Holds the keyboard-light choices: an Enabled flag and two integer selectors, ColorType and
 * Concept. The attributes make it depend on a license and on gaze capability, checked both for the
 * current device and for the most capable device ever connected. Each property is kept as text in
 * SettingsBase under its own name and is written with the invariant culture.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.KeyboardLight
{
    [LicenseConstraint(LicenseGuid="cbeaebe7-0ff6-47c6-a7b3-c7927036d78f",TrueValue= AvailabilityControl.ConstraintLevel.Enabled,FalseValue= AvailabilityControl.ConstraintLevel.NotAvailable)]
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.Gaze, FalseValue = AvailabilityControl.ConstraintLevel.Disabled)]
    [HighestEverConnectedTrackingDeviceCapabilityConstraint(DeviceCapability = DeviceCapability.Gaze, FalseValue = AvailabilityControl.ConstraintLevel.NotExposed, TrueValue = AvailabilityControl.ConstraintLevel.Enabled)]
    public class ConceptSettings : SettingsBase, IFeatureSettings
    {
        public ConceptSettings(SettingsRoot settingsRoot)
            : base(settingsRoot)
        {

        }

        [Setting("True")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Enabled"); }
        }

        [Setting("1")]
        public int ColorType
        {
            // Any integer is accepted, because nothing here limits ColorType or Concept to a
            // range. Convert.ToInt32 throws on text that is not a whole number.
            get { return Convert.ToInt32(GetPropertyValue("ColorType")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "ColorType"); }
        }

        [Setting("1")]
        public int Concept
        {
            get { return Convert.ToInt32(GetPropertyValue("Concept")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Concept"); }
        }
    }
}
